/*
 * Checks three low-level helpers, each test on its own data: the event bus delivers a broadcast's
 * arguments to every listener still registered, in registration order; the sparse-array packer
 * round-trips a mostly zero buffer and throws when the output buffer is too small; EasyCrypt
 * applied twice restores its input.
 */
using System;
using System.Collections.Generic;
using Chiji.Gameplay.Utilities;
using Chiji.Util;
using SA.Common;
using Xunit;

namespace Chiji.Tests
{
    // The event bus and the packing that the connectors and the static data rest on.
    public class CoreTests
    {
        [Fact]
        public void EventManager_DeliversArgumentsToEachListener_UntilRemoved()
        {
            var got = new List<string>();
            Action<int, string> first = (n, s) => got.Add("first " + n + s);
            Action<int, string> second = (n, s) => got.Add("second " + n + s);
            // Both listeners go on the same event, first then second, so the expected list also
            // fixes the delivery order.
            EventManager.instance.RegisterListener(EventID.Battle_Start, first);
            EventManager.instance.RegisterListener(EventID.Battle_Start, second);

            EventManager.instance.BroadCast(EventID.Battle_Start, 7, "x");
            EventManager.instance.RemoveListener(EventID.Battle_Start, first);
            EventManager.instance.BroadCast(EventID.Battle_Start, 8, "y");
            EventManager.instance.RemoveListener(EventID.Battle_Start, second);
            EventManager.instance.BroadCast(EventID.Battle_Start, 9, "z");

            // Traced: 7,"x" reaches both listeners; 8,"y" reaches only second, because first was
            // removed; 9,"z" reaches neither, so exactly three entries remain.
            Assert.Equal(new[] { "first 7x", "second 7x", "second 8y" }, got);
        }

        [Fact]
        public void SparseArray_RoundTrips_AndRefusesOutputBeyondItsBuffer()
        {
            byte[] data = new byte[300];
            // Only three of the 300 bytes are non-zero, so the packed form must come out shorter
            // than the input.
            data[0] = 5; data[150] = 200; data[299] = 1;
            // The output buffer is 601 bytes, more than twice the input.
            byte[] packed = new byte[data.Length * 2 + 1];
            int packedLength = CtiUtility.SparseArray_Compress(data, data.Length, ref packed);
            Assert.True(packedLength < data.Length);

            byte[] unpacked = new byte[data.Length];
            int unpackedLength = CtiUtility.SparseArray_Decompress(packed, packedLength, ref unpacked);
            Assert.Equal(data.Length, unpackedLength);
            Assert.Equal(data, unpacked);

            // A 100-byte target cannot hold the 300 unpacked bytes; ThrowsAny accepts any
            // exception type.
            byte[] small = new byte[100];
            Assert.ThrowsAny<Exception>(() => CtiUtility.SparseArray_Decompress(packed, packedLength, ref small));
        }

        [Fact]
        public void EasyCrypt_IsItsOwnInverse()
        {
            byte[] data = new byte[64];
            // The byte cast wraps: i = 37 gives 259, stored as 3.
            for (int i = 0; i < data.Length; ++i) data[i] = (byte)(i * 7);
            byte[] copy = (byte[])data.Clone();
            FileSystem.EasyCrypt(ref copy);
            // The first pass must change the bytes, so a transform that leaves data untouched
            // fails here.
            Assert.NotEqual(data, copy);
            FileSystem.EasyCrypt(ref copy);
            Assert.Equal(data, copy);
        }
    }
}
