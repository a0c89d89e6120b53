namespace Race_Hub_Scripts.DataGraph {
    /// <summary>One pixel column of decimated data: min / max plus the first and last value in it.</summary>
    public struct MinMaxBucket {
        /// <summary>
        /// False means the other fields are the zeros left by clearing.
        /// </summary>
        public bool HasData;
        public float Min;
        public float Max;
        public float First;
        public float Last;
    }
}
