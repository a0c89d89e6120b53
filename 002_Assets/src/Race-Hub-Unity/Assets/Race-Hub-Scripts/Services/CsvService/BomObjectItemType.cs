/*
 * Holds a single item type, LED, with the value 0.
 */
namespace Race_Hub_Scripts.Services.CsvService
{
    public enum BomObjectItemType
    {
        LED,
    }
}
