/*
 * Lists the three states a recorder can be in: idle, recording and paused.
 */
namespace Race_Hub_Scripts.DataGraph {
    public enum RecorderState {
        Idle,
        Recording,
        Paused,
    }
}
