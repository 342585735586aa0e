namespace tray.Controls {
    /// <summary>
    /// Values are implicit, so FAILED is zero and an unset status reads as failed.
    /// </summary>
    public enum AuthenticationStatus {
        FAILED,
        SUCCESS,
        CANCELLED,
        ERROR
    }

    public enum UserStatus {
        LOGGED_OUT = 0,
        LOGGED_IN = 1,
        AUTHENTICATING = 2
    }

    /// <summary>
    /// CONNECTED is zero, so an unset ConnectionStatus reads as connected.
    /// </summary>
    public enum ConnectionStatus {
        CONNECTED = 0,
        DISCONNECTED = 1
    }
}
