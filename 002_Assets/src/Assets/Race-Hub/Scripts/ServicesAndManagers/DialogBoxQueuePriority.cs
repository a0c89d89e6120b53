namespace ServicesAndManagers
{
    //Priority of a queued dialog box: 0 is lowest and 5 is highest, the highest is shown first
    public enum DialogBoxQueuePriority
    {
        Default = 0,
        ConfirmationDialog = 1,
        VoucherDialog = 2,
        PhotosensitivityWarning = 5,
    }
}
