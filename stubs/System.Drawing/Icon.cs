// Stand-in for System.Drawing.Icon of System.Drawing.Common (GDI+, Windows only).
// Called members only: an icon loaded from an .ico file, whose header (ICONDIR) it checks as the real one does.
using System.IO;

namespace System.Drawing
{
    public sealed class Icon
    {
        private readonly byte[] _data;

        public Icon(string fileName)
        {
            _data = File.ReadAllBytes(fileName);
            // ICONDIR: reserved 0, type 1 (icon), image count, then 16 bytes a directory entry
            if (_data.Length < 6 || BitConverter.ToUInt16(_data, 0) != 0 || BitConverter.ToUInt16(_data, 2) != 1
                || BitConverter.ToUInt16(_data, 4) == 0 || _data.Length < 6 + 16 * BitConverter.ToUInt16(_data, 4))
            {
                throw new ArgumentException("Argument 'picture' must be a picture that can be used as a Icon.", nameof(fileName));
            }
        }
    }
}
