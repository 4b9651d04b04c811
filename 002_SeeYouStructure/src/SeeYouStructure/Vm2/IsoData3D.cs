/*
 * An 8-byte explicit-layout union read either as one long ID or through overlapping views. These
 * are 2D bounds, a Z range with a length, or a packed point: a flag byte, 16-bit x, y and z at
 * offsets 1, 3 and 5, and a meta byte. Writing any view overwrites the bytes it shares with the
 * others.
 */
namespace SeeYouStructure.Vm2 {
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit, Size=8, Pack=0)]
public struct IsoData3D {
    [FieldOffset(0)]
    public long ID;
        [FieldOffset(0)]
        public ushort minX;
        [FieldOffset(2)]
        public ushort minY;
        [FieldOffset(4)]
        public ushort maxX;
        [FieldOffset(6)]
        public ushort maxY;
        [FieldOffset(0)]
        public ushort minZ;
        [FieldOffset(2)]
        public ushort maxZ;
        [FieldOffset(4)]
        public uint length;
        [FieldOffset(0)]
        public byte flag;
        [FieldOffset(1)]
        public ushort x;
        [FieldOffset(3)]
        public ushort y;
        [FieldOffset(5)]
        public ushort z;
        [FieldOffset(7)]
        public byte meta;

        /// <summary>
        /// Every field must be assigned, so the zeros come first and x, y and z last, letting them
        /// survive. Each int is cut to 16 bits; for example, 70000 becomes 4464.
        /// </summary>
        public IsoData3D(int x, int y, int z) {
            this.ID = 0;
            this.minX = 0;
            this.minY = 0;
            this.maxX = 0;
            this.maxY = 0;
            this.minZ = 0;
            this.maxZ = 0;
            this.length = 0;
            this.flag = 0;
            this.meta = 0;
            this.x = (ushort)x;
            this.y = (ushort)y;
            this.z = (ushort)z;
        }
        
        /// <summary>
        /// Shows only the packed-point view.
        /// </summary>
        public override string ToString() {
            return x.ToString() + "," + y.ToString() + "," + z.ToString();
        }
    }
}
