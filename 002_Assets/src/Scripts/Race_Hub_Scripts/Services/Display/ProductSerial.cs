namespace Race_Hub_Scripts.Services.Display
{
    //The request for the product serial number; the reply carries the 10 ASCII characters after the command byte
    public enum ProductSerial : byte
    {
        Product_serial = 0x10,
    }
}
