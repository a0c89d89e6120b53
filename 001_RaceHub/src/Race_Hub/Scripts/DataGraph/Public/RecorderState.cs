namespace Race_Hub_Scripts.DataGraph {
    public enum RecorderState {
        Stopped,
        Recording,
        Paused,
    }
}
