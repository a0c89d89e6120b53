namespace Race_Hub_Scripts.Services.Helpers
{
    /// <summary>
    /// A range of whole numbers from Min to Max, both included (e.g. the UDP ports a game may send to).
    /// </summary>
    public struct Range
    {
        public int Min;
        public int Max;
    }
}
