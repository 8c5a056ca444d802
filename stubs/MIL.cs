// Stand-in for the imaging library's calls, which can't be had here: a small working
// replacement written from the calls in src/, the example and the tests, with only those calls.
// Buffers live in unmanaged memory until freed; there is no licence, no device and no display.
// The constants' values are the stand-in's own. See README.md.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Matrox.MatroxImagingLibrary
{
    public static class MIL
    {
        #region -- Constants --
        public const long M_NULL = 0;
        public const long M_DEFAULT = 0x10000000L;
        public const long M_DEFAULT_HOST = 0x10000001L;

        public const long M_ERROR = 1;
        public const long M_PRINT_ENABLE = 1;

        public const long M_IMAGE = 0x4;
        public const long M_PROC = 0x200;
        public const long M_HOST_ADDRESS = 0x10;

        public const long M_SIZE_X = 1;
        public const long M_SIZE_Y = 2;
        public const long M_SIZE_BAND = 3;
        public const long M_SIZE_BIT = 4;
        public const long M_PITCH_BYTE = 5;
        public const long M_PARENT_OFFSET_X = 6;
        public const long M_PARENT_OFFSET_Y = 7;
        public const long M_ANCESTOR_OFFSET_BIT = 8;
        #endregion

        #region -- Objects --
        private sealed class Application
        {
        }

        private sealed class HostSystem
        {
        }

        private sealed class BlobResult
        {
            public int Count;
        }

        /// <summary>
        /// An image buffer, or a child window over its parent's memory. Rows are Pitch bytes
        /// apart; bands are stored pixel by pixel; a 1-bit buffer packs 8 pixels a byte, the
        /// first pixel in the lowest bit.
        /// </summary>
        private sealed class Buffer
        {
            public IntPtr Memory;
            public bool OwnsMemory;
            public Buffer Parent;
            public long SizeX, SizeY, Band, Bit, Pitch, OffsetX, OffsetY;

            public long AncestorX
            {
                get { return this.Parent == null ? 0 : this.Parent.AncestorX + this.OffsetX; }
            }

            public long AncestorY
            {
                get { return this.Parent == null ? 0 : this.Parent.AncestorY + this.OffsetY; }
            }

            public long Max
            {
                get { return (1L << (int)this.Bit) - 1; }
            }

            public IntPtr Address(long x, long y, long band)
            {
                long ax = this.AncestorX + x;
                long row = (this.AncestorY + y) * this.Pitch;

                if (this.Bit == 1)
                    return this.Memory + (int)(row + ax / 8);

                return this.Memory + (int)(row + (ax * this.Band + band) * (this.Bit / 8));
            }

            public long Get(long x, long y, long band)
            {
                IntPtr address = this.Address(x, y, band);

                if (this.Bit == 1)
                    return (Marshal.ReadByte(address) >> (int)((this.AncestorX + x) % 8)) & 1;

                if (this.Bit == 8)
                    return Marshal.ReadByte(address);

                return (ushort)Marshal.ReadInt16(address);
            }

            /// <summary>
            /// Stores a value in the buffer's depth: into 1 bit any nonzero value is 1, elsewhere
            /// a value out of range is clipped.
            /// </summary>
            public void Set(long x, long y, long band, long value)
            {
                IntPtr address = this.Address(x, y, band);
                value = this.Bit == 1 ? (value != 0 ? 1 : 0) : Math.Min(Math.Max(value, 0), this.Max);

                if (this.Bit == 1)
                {
                    int mask = 1 << (int)((this.AncestorX + x) % 8);
                    byte old = Marshal.ReadByte(address);
                    Marshal.WriteByte(address, (byte)(value != 0 ? old | mask : old & ~mask));
                }
                else if (this.Bit == 8)
                    Marshal.WriteByte(address, (byte)value);
                else
                    Marshal.WriteInt16(address, (short)(ushort)value);
            }

            /// <summary>
            /// Places the window of a child inside its parent.
            /// </summary>
            public void Place(long offset_x, long offset_y, long size_x, long size_y)
            {
                if (offset_x < 0 || offset_y < 0 || size_x <= 0 || size_y <= 0
                    || offset_x + size_x > this.Parent.SizeX || offset_y + size_y > this.Parent.SizeY)
                    throw new MILException("The child window is outside its parent.");

                this.OffsetX = offset_x;
                this.OffsetY = offset_y;
                this.SizeX = size_x;
                this.SizeY = size_y;
            }
        }

        private static readonly Dictionary<long, object> Objects = new Dictionary<long, object>();
        private static long NextId = 1;

        private static MIL_ID Add(object item)
        {
            Objects.Add(NextId, item);
            return new MIL_ID(NextId++);
        }

        private static T Find<T>(MIL_ID id) where T : class
        {
            object item;
            if (Objects.TryGetValue(id.Value, out item) && item is T)
                return (T)item;

            throw new MILException("Id " + id.Value + " is not a live " + typeof(T).Name + ".");
        }

        private static T Remove<T>(MIL_ID id) where T : class
        {
            T item = Find<T>(id);
            Objects.Remove(id.Value);
            return item;
        }

        /// <summary>
        /// Whether the id is live; M_DEFAULT stands for any live object of the kind.
        /// </summary>
        private static bool IsLive<T>(MIL_ID id) where T : class
        {
            return id == M_DEFAULT ? Objects.Values.OfType<T>().Any() : Find<T>(id) != null;
        }

        /// <summary>
        /// The host system lives with an application; M_DEFAULT is the allocated system.
        /// </summary>
        private static void CheckSystem(MIL_ID sys_id)
        {
            if (!(sys_id == M_DEFAULT_HOST ? IsLive<Application>(M_DEFAULT) : IsLive<HostSystem>(sys_id)))
                throw new MILException("No system is allocated for id " + sys_id.Value + ".");
        }
        #endregion

        #region -- Application and system --
        /// <summary>
        /// ServerDescription and InitFlag are ignored in this stub, while the library uses them to
        /// choose the server and how the application starts.
        /// </summary>
        public static void MappAlloc(long ServerDescription, long InitFlag, ref MIL_ID ApplicationIdPtr)
        {
            ApplicationIdPtr = Add(new Application());
        }

        public static void MappFree(MIL_ID ApplicationId)
        {
            Remove<Application>(ApplicationId);
        }

        /// <summary>
        /// Error printing and the other settings have no effect on the stand-in.
        /// </summary>
        public static void MappControl(MIL_ID ContextAppId, long ControlType, long ControlValue)
        {
        }

        public static void MappControlMp(MIL_ID ContextAppId, long ControlType, long TargetMpId, long ControlValue, ulong[] AffinityMaskArrayPtr)
        {
        }

        /// <summary>
        /// The stand-in has no licence to give: every inquiry answers 0.
        /// </summary>
        public static void MappInquire(MIL_ID ContextAppId, long InquireType, ref MIL_INT UserVarPtr)
        {
            UserVarPtr = 0;
        }

        /// <summary>
        /// SystemDescriptor, SystemNum and InitFlag are ignored here, and every call gives a new
        /// host system. The library allocates the system those arguments name.
        /// </summary>
        public static void MsysAlloc(MIL_ID ContextAppId, string SystemDescriptor, long SystemNum, long InitFlag, ref MIL_ID SysIdPtr)
        {
            if (!IsLive<Application>(ContextAppId))
                throw new MILException("No application is allocated.");

            SysIdPtr = Add(new HostSystem());
        }

        public static void MsysFree(MIL_ID SysId)
        {
            Remove<HostSystem>(SysId);
        }
        #endregion

        #region -- Buffers --
        private static MIL_ID AllocBuffer(MIL_ID sys_id, long size_band, long size_x, long size_y, long type, long pitch, ulong address)
        {
            CheckSystem(sys_id);
            if (type != 1 && type != 8 && type != 16)
                throw new MILException("Depth " + type + " is not supported.");

            Buffer buffer = new Buffer { SizeX = size_x, SizeY = size_y, Band = size_band, Bit = type };
            // The default pitch rounds a row up to 4 bytes, as a System.Drawing bitmap's stride.
            buffer.Pitch = pitch == M_DEFAULT ? (size_x * size_band * type + 31) / 32 * 4 : pitch;
            buffer.OwnsMemory = address == 0;
            buffer.Memory = buffer.OwnsMemory ? Marshal.AllocHGlobal((IntPtr)(buffer.Pitch * size_y)) : new IntPtr((long)address);

            return Add(buffer);
        }

        /// <summary>
        /// Attribute is ignored in this stub, and MbufAllocColor and MbufCreate2d ignore it as
        /// well. The library uses it to set what the buffer may be used for, such as image
        /// processing or display.
        /// </summary>
        public static void MbufAlloc2d(MIL_ID SysId, long SizeX, long SizeY, long Type, long Attribute, ref MIL_ID BufIdPtr)
        {
            BufIdPtr = AllocBuffer(SysId, 1, SizeX, SizeY, Type, M_DEFAULT, 0);
        }

        public static void MbufAllocColor(MIL_ID SysId, long SizeBand, long SizeX, long SizeY, long Type, long Attribute, ref MIL_ID BufIdPtr)
        {
            BufIdPtr = AllocBuffer(SysId, SizeBand, SizeX, SizeY, Type, M_DEFAULT, 0);
        }

        /// <summary>
        /// Wraps the caller's memory at Address without a copy; it is never freed here.
        /// </summary>
        public static void MbufCreate2d(MIL_ID SysId, long SizeX, long SizeY, long Type, long Attribute, long ControlFlag, long Pitch, ulong Address, ref MIL_ID BufIdPtr)
        {
            if (ControlFlag != M_HOST_ADDRESS || Address == 0)
                throw new MILException("Only a host address can be wrapped.");

            // The pitch is given in pixels; the buffer keeps it in bytes.
            BufIdPtr = AllocBuffer(SysId, 1, SizeX, SizeY, Type, Pitch == M_DEFAULT ? Pitch : Pitch * Type / 8, Address);
        }

        public static MIL_ID MbufChild2d(MIL_ID ParentBufId, long OffX, long OffY, long SizeX, long SizeY, MIL_ID ChildBufIdPtr)
        {
            Buffer parent = Find<Buffer>(ParentBufId);
            Buffer child = new Buffer { Memory = parent.Memory, Parent = parent, Band = parent.Band, Bit = parent.Bit, Pitch = parent.Pitch };
            child.Place(OffX, OffY, SizeX, SizeY);

            return Add(child);
        }

        public static void MbufChildMove(MIL_ID BufId, long OffsetX, long OffsetY, long SizeX, long SizeY, long ControlFlag)
        {
            Buffer child = Find<Buffer>(BufId);
            if (child.Parent == null)
                throw new MILException("Id " + BufId.Value + " is not a child buffer.");

            child.Place(OffsetX, OffsetY, SizeX, SizeY);
        }

        public static void MbufFree(MIL_ID BufId)
        {
            Buffer buffer = Remove<Buffer>(BufId);

            if (buffer.OwnsMemory)
                Marshal.FreeHGlobal(buffer.Memory);
        }

        public static void MbufClear(MIL_ID DestImageBufId, double Color)
        {
            Buffer buffer = Find<Buffer>(DestImageBufId);

            for (long y = 0; y < buffer.SizeY; y++)
                for (long x = 0; x < buffer.SizeX; x++)
                    for (long b = 0; b < buffer.Band; b++)
                        buffer.Set(x, y, b, (long)Color);
        }

        /// <summary>
        /// Copies pixel by pixel into the destination's depth; a 1 of a 1-bit source becomes the
        /// destination's largest value, and one band is spread over three.
        /// </summary>
        public static void MbufCopy(MIL_ID SrcBufId, MIL_ID DestBufId)
        {
            Buffer source = Find<Buffer>(SrcBufId);
            Buffer target = Find<Buffer>(DestBufId);

            for (long y = 0; y < Math.Min(source.SizeY, target.SizeY); y++)
                for (long x = 0; x < Math.Min(source.SizeX, target.SizeX); x++)
                    for (long b = 0; b < target.Band; b++)
                    {
                        long value = source.Get(x, y, Math.Min(b, source.Band - 1));
                        target.Set(x, y, b, source.Bit == 1 && value != 0 ? target.Max : value);
                    }
        }

        public static void MbufInquire(MIL_ID BufId, long InquireType, ref MIL_INT UserVarPtr)
        {
            Buffer buffer = Find<Buffer>(BufId);

            switch (InquireType)
            {
                case M_SIZE_X: UserVarPtr = buffer.SizeX; break;
                case M_SIZE_Y: UserVarPtr = buffer.SizeY; break;
                case M_SIZE_BAND: UserVarPtr = buffer.Band; break;
                case M_SIZE_BIT: UserVarPtr = buffer.Bit; break;
                case M_PITCH_BYTE: UserVarPtr = buffer.Pitch; break;
                case M_HOST_ADDRESS: UserVarPtr = (long)buffer.Address(0, 0, 0); break;
                case M_PARENT_OFFSET_X: UserVarPtr = buffer.OffsetX; break;
                case M_PARENT_OFFSET_Y: UserVarPtr = buffer.OffsetY; break;
                case M_ANCESTOR_OFFSET_BIT: UserVarPtr = buffer.Bit == 1 ? buffer.AncestorX % 8 : 0; break;
                default: throw new MILException("Inquire type " + InquireType + " is not supported.");
            }
        }

        public static void MbufDiskInquire(string FileName, long InquireType, ref MIL_INT UserVarPtr)
        {
            try
            {
                using (Image image = Image.FromFile(FileName))
                {
                    if (InquireType == M_SIZE_X)
                        UserVarPtr = image.Width;
                    else if (InquireType == M_SIZE_Y)
                        UserVarPtr = image.Height;
                    else
                        throw new MILException("Inquire type " + InquireType + " is not supported.");
                }
            }
            catch (Exception e) when (!(e is MILException))
            {
                throw new MILException("Can't read " + FileName + ": " + e.Message);
            }
        }
        #endregion

        #region -- Blob analysis --
        public static void MblobAllocResult(MIL_ID SysId, ref MIL_ID BlobResIdPtr)
        {
            CheckSystem(SysId);
            BlobResIdPtr = Add(new BlobResult());
        }

        /// <summary>
        /// Counts the 8-connected groups of nonzero pixels of the image's first band.
        /// </summary>
        public static void MblobCalculate(MIL_ID BlobIdentImageId, MIL_ID BlobResId)
        {
            Buffer image = Find<Buffer>(BlobIdentImageId);
            BlobResult result = Find<BlobResult>(BlobResId);
            bool[,] seen = new bool[image.SizeX, image.SizeY];
            Stack<Point> open = new Stack<Point>();
            result.Count = 0;

            for (int y = 0; y < image.SizeY; y++)
                for (int x = 0; x < image.SizeX; x++)
                {
                    if (seen[x, y] || image.Get(x, y, 0) == 0)
                        continue;

                    result.Count++;
                    seen[x, y] = true;
                    open.Push(new Point(x, y));
                    while (open.Count > 0)
                    {
                        Point p = open.Pop();
                        for (int ny = Math.Max(p.Y - 1, 0); ny <= Math.Min(p.Y + 1, image.SizeY - 1); ny++)
                            for (int nx = Math.Max(p.X - 1, 0); nx <= Math.Min(p.X + 1, image.SizeX - 1); nx++)
                                if (!seen[nx, ny] && image.Get(nx, ny, 0) != 0)
                                {
                                    seen[nx, ny] = true;
                                    open.Push(new Point(nx, ny));
                                }
                    }
                }
        }

        public static void MblobGetNumber(MIL_ID BlobResId, ref MIL_INT CountVarPtr)
        {
            CountVarPtr = Find<BlobResult>(BlobResId).Count;
        }

        public static void MblobFree(MIL_ID BlobResId)
        {
            Remove<BlobResult>(BlobResId);
        }
        #endregion
    }
}
