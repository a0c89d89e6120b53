using System.Collections.Generic;

namespace Race_Hub_Scripts.DataGraph {
    /// <summary>
    /// Implemented by every data provider. The recorder calls
    /// <see cref="Start"/> with itself; a source then registers its handles and
    /// pushes samples and markers, reading <see cref="DataRecorder.Now"/> to stamp each value.
    /// <para>
    /// Every <see cref="Start"/> must be answered by a <see cref="Stop"/> before the next
    /// <see cref="Start"/>, and all of the source's threads must be stopped and joined inside
    /// that <see cref="Stop"/>.
    /// </para>
    /// </summary>
    public interface IDataSource {
        /// <summary>Human-readable name of the source.</summary>
        string DisplayName { get; }

        /// <summary>False when the source cannot produce anything on this machine.</summary>
        bool IsAvailable { get; }

        /// <summary>Start producing. The recorder passes itself.</summary>
        void Start(DataRecorder recorder);

        /// <summary>Stop producing and join all of the source's own threads. Safe to call when never started.</summary>
        void Stop();

        /// <summary>The source's settings; empty when the source has none.</summary>
        IReadOnlyList<SourceSetting> Settings { get; }
    }
}
