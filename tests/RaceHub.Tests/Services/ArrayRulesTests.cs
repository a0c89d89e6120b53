/*
 * Checks the array helpers: taking a sub-array, packing ushorts into bytes and spreading a
 * bitfield into booleans.
 */
using Race_Hub_Scripts.Utils;
using Xunit;

namespace RaceHub.Tests.Services
{
    [Collection("Engine")]
    public class ArrayRulesTests
    {
        [Fact]
        public void SubArray_TakesFromStartUpToEndExclusive()
        {
            // Start inclusive, end exclusive: (1, 3) takes indices 1 and 2, giving 2 and 3.
            Assert.Equal(new[] { 2, 3 }, new[] { 1, 2, 3, 4 }.SubArray(1, 3));
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { 1, 2, 3, 4 }.SubArray(0, 4));
        }

        [Fact]
        public void SubArray_RefusesBoundsOutsideTheArray()
        {
            using var scene = new ServicesScene(SWVersionType.DEVTEST); // bounds outside are logged
            int[] arr = { 1, 2, 3, 4 };
            // Start past end, a negative start, start equal to the length even with an empty
            // range, and end past the length each give null.
            Assert.Null(arr.SubArray(3, 1));
            Assert.Null(arr.SubArray(-1, 2));
            Assert.Null(arr.SubArray(4, 4));
            Assert.Null(arr.SubArray(1, 5));
        }

        [Fact]
        public void UshortsBecomeLittleEndianBytes_AndBitfieldsBooleans()
        {
            // Low byte first: 0x1234 becomes 0x34, 0x12.
            Assert.Equal(new byte[] { 0x34, 0x12, 0xFF, 0x00 }, new ushort[] { 0x1234, 0x00FF }.ToByteShiftedByteArray());
            // Bit i goes to bits[i]; 0x80000005 sets bits 0, 2 and 31.
            bool[] bits = ArrayUtil.BitfieldToBooleans(0x80000005);
            Assert.True(bits[0] && !bits[1] && bits[2] && bits[31]);
        }
    }
}
