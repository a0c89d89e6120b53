/*
 * Describes one adjustable numeric setting: name, tooltip, kind, allowed range, and delegates that
 * read and write its value.
 */
using System;

namespace Race_Hub_Scripts.DataGraph
{
    public sealed class SourceSetting
    {
        public string Name;
        public string Tooltip;
        public SourceSettingKind Kind;
        public float Min;
        public float Max;
        public Func<float> Get;
        public Action<float> Set;
    }
}
