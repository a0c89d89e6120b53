/*
 * Wraps one bool; the parameterless constructor leaves Status false, and it can't change later.
 */
namespace Race_Hub_Scripts.MelteNo.DataObjects.StatusHolders
{
    public class StatusHolderBool
    {
        public bool Status { get; }

        public StatusHolderBool()
        {
        }

        public StatusHolderBool(bool status)
        {
            Status = status;
        }
    }
}
