// Stand-in for Microsoft.WindowsMobile.DirectX.Direct3D (a renderer and its device). Plain: the
// device keeps the states it is given and draws nothing. Buffers keep their data (Lock returns an
// array of the buffer's element type and length), the viewport is the owner control's client area,
// and the Geometry probes compute true results, since picking a tile by mouse rests on them.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.WindowsMobile.DirectX.Direct3D
{
    public enum DeviceType { Default = 0 }
    public enum CreateFlags { None = 0 }
    public enum SwapEffect { Discard = 1 }
    public enum DepthFormat { D16 = 80 }
    public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }
    public enum LightType { Point = 1, Spot = 2, Directional = 3 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum TextureArgument { Diffuse = 0, TextureColor = 2 }
    public enum TextureOperation { Disable = 1, SelectArg1 = 2, Modulate = 4 }
    public enum PrimitiveType { TriangleList = 4 }
    public enum Usage { None = 0, WriteOnly = 8 }
    public enum Pool { Managed = 1, SystemMemory = 2 }
    public enum LockFlags { None = 0 }
    public enum Format { Unknown = 0 }
    [Flags] public enum MeshFlags { SystemMemory = 0x110, Managed = 0x220 }
    [Flags] public enum VertexFormats { None = 0, Position = 2, Normal = 0x10, Texture1 = 0x100 }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public DepthFormat AutoDepthStencilFormat;
        public bool EnableAutoDepthStencil;
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinZ, MaxZ;
    }

    public struct Material
    {
        public Color Ambient, Diffuse;
    }

    public class RenderStateManager
    {
        public bool ZBufferEnable, Lighting;
        public Cull CullMode;
        public Color Ambient;
    }

    public class TextureStage
    {
        public TextureArgument ColorArgument1, ColorArgument2;
        public TextureOperation ColorOperation, AlphaOperation;
    }

    public class Light
    {
        public LightType Type;
        public Color Diffuse;
        public Vector3 Position, Direction;
        public float Range;
        public bool Enabled;
    }

    public class Transforms
    {
        public Matrix Projection = Matrix.Identity, View = Matrix.Identity, World = Matrix.Identity;
    }

    public class VertexProcessingCaps
    {
        /// <summary>
        /// This capability is fixed at true in this stub, while the real device reports what its
        /// hardware supports.
        /// </summary>
        public bool SupportsDirectionalLights = true;
    }

    public class Caps
    {
        public VertexProcessingCaps VertexProcessingCaps = new VertexProcessingCaps();
        public int MaxActiveLights = 8;
    }

    public class Device : IDisposable
    {
        private readonly Control owner;
        private readonly TextureStage[] textureStages = { new TextureStage(), new TextureStage() };
        private readonly Light[] lights = { new Light(), new Light(), new Light(), new Light() };

        public event EventHandler DeviceReset;
        public event EventHandler Disposing;

        public RenderStateManager RenderState = new RenderStateManager();
        public Transforms Transform = new Transforms();
        public Caps DeviceCaps = new Caps();
        public Material Material;
        public IndexBuffer Indices;

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, PresentParameters presentationParameters)
        {
            // Only the control is kept, and the type, flags and parameters are ignored; the real
            // constructor creates a device from them.
            owner = renderWindow;
        }

        public TextureStage[] TextureState { get { return textureStages; } }
        public Light[] Lights { get { return lights; } }

        public Viewport Viewport
        {
            // The viewport is built from the owner's current client size on each read, with X, Y
            // and MinZ at 0 and MaxZ at 1, whereas the real device returns the viewport it holds.
            get
            {
                Viewport vp = new Viewport();
                vp.Width = owner.ClientSize.Width;
                vp.Height = owner.ClientSize.Height;
                vp.MaxZ = 1f;
                return vp;
            }
        }

        public void Reset(PresentParameters presentationParameters)
        {
            // Reset only raises DeviceReset and ignores the parameters.
            if (DeviceReset != null)
                DeviceReset(this, EventArgs.Empty);
        }

        /// <summary>
        /// These calls do nothing in this stub, while the real device clears, draws and presents to
        /// the window.
        /// </summary>
        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }
        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) { }
        public void SetTexture(int stage, BaseTexture texture) { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount) { }

        public void Dispose()
        {
            if (Disposing != null)
                Disposing(this, EventArgs.Empty);
        }
    }

    public class BaseTexture
    {
        public void Dispose() { }
    }

    public class Texture : BaseTexture { }

    public static class TextureLoader
    {
        /// <summary>Reads the picture's bytes (a missing stream fails as on the device) and keeps nothing.</summary>
        public static Texture FromStream(Device device, Stream stream)
        {
            stream.CopyTo(Stream.Null);
            return new Texture();
        }
    }

    public class Sprite
    {
        public Sprite(Device device) { }
        public void Dispose() { }
    }

    /// <summary>Bytes of a locked vertex buffer.</summary>
    public class GraphicsStream : MemoryStream
    {
        public GraphicsStream(byte[] data) : base(data) { }
    }

    public class VertexBuffer : IDisposable
    {
        private readonly int count;
        private Array data;

        public event EventHandler Created;

        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            count = numVerts;
            data = Array.CreateInstance(typeVertexType, numVerts);
        }

        internal VertexBuffer(int numVerts)
        {
            count = numVerts;
        }

        public Array Lock(int offsetToLock, LockFlags flags)
        {
            // This returns the managed array the buffer holds, so writes take effect at once
            // without Unlock; the real Lock maps buffer memory until Unlock.
            return data;
        }

        public Array Lock(int offsetToLock, Type typeVertex, LockFlags flags, params int[] ranks)
        {
            if (data == null || data.GetType().GetElementType() != typeVertex)
                data = Array.CreateInstance(typeVertex, ranks.Length > 0 ? ranks[0] : count);
            return data;
        }

        /// <summary>The vertices as bytes, each element laid out as in memory.</summary>
        public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
        {
            // The bytes are a copy, so writing to the returned stream leaves the buffer unchanged,
            // unlike the library's stream over locked memory.
            if (data == null || data.Length == 0)
                return new GraphicsStream(new byte[0]);
            int size = Marshal.SizeOf(data.GetType().GetElementType());
            byte[] bytes = new byte[size * data.Length];
            IntPtr p = Marshal.AllocHGlobal(size);
            try
            {
                for (int i = 0; i < data.Length; i++)
                {
                    Marshal.StructureToPtr(data.GetValue(i), p, false);
                    Marshal.Copy(p, bytes, i * size, size);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
            return new GraphicsStream(bytes);
        }

        public void Unlock() { }
        public void Dispose() { }
    }

    public class IndexBuffer : IDisposable
    {
        private Array data;

        public event EventHandler Created;

        public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
        {
            data = Array.CreateInstance(typeIndexType, numberIndices);
        }

        internal IndexBuffer(int numberIndices)
        {
            data = new short[numberIndices];
        }

        public void SetData(Array values, int lockAtOffset, LockFlags flags)
        {
            Array.Copy(values, 0, data, lockAtOffset, values.Length);
        }

        public Array Lock(int offsetToLock, Type typeIndex, LockFlags flags, params int[] ranks)
        {
            if (data.GetType().GetElementType() != typeIndex)
                data = Array.CreateInstance(typeIndex, ranks.Length > 0 ? ranks[0] : data.Length);
            return data;
        }

        public void Unlock() { }
        public void Dispose() { }
    }

    public static class CustomVertex
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct PositionTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;
            public float X, Y, Z, Tu, Tv;

            public PositionTextured(float xvalue, float yvalue, float zvalue, float u, float v)
            {
                X = xvalue; Y = yvalue; Z = zvalue; Tu = u; Tv = v;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PositionNormalTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
            public float X, Y, Z, Nx, Ny, Nz, Tu, Tv;
        }
    }

    public class MeshOptions
    {
        public MeshFlags Value;
    }

    public class Mesh : IDisposable
    {
        public VertexBuffer VertexBuffer;
        public IndexBuffer IndexBuffer;
        public MeshOptions Options = new MeshOptions();
        public VertexFormats VertexFormat;
        public int NumberVertices;
        private readonly int numberFaces;

        public Mesh(int numFaces, int numVertices, MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            numberFaces = numFaces;
            NumberVertices = numVertices;
            Options.Value = options;
            VertexFormat = vertexFormat;
            VertexBuffer = new VertexBuffer(numVertices);
            IndexBuffer = new IndexBuffer(numFaces * 3);
        }

        /// <summary>A copy with the same vertices and indices under new options and format.</summary>
        public Mesh Clone(MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            Mesh copy = new Mesh(numberFaces, NumberVertices, options, vertexFormat, device);
            // The clone shares the same buffer objects, so changes through one mesh show in the
            // other; the library's Clone builds new buffers.
            copy.VertexBuffer = VertexBuffer;
            copy.IndexBuffer = IndexBuffer;
            return copy;
        }

        /// <summary>
        /// Nothing is drawn in this stub.
        /// </summary>
        public void DrawSubset(int attributeId) { }
        public void Dispose() { }
    }

    public static class MeshLoader
    {
        /// <summary>
        /// The meshes ship as blank placeholders: the stand-in reads the file and gives an empty
        /// mesh with one plain material, so nothing is drawn.
        /// </summary>
        public static Mesh LoadMesh(Device device, Stream stream, MeshFlags options, out Material[] materials, out string[] textureFilenames)
        {
            stream.CopyTo(Stream.Null);
            materials = new Material[1];
            textureFilenames = new string[] { "" };
            return new Mesh(0, 0, options, CustomVertex.PositionNormalTextured.Format, device);
        }
    }

    public static class Geometry
    {
        /// <summary>Does the ray pos + t * dir (t >= 0) meet the box (slab test; corners in any order)?</summary>
        public static bool BoxBoundProbe(Vector3 minVector, Vector3 maxVector, Vector3 rayPosition, Vector3 rayDirection)
        {
            float[] lo = { minVector.X, minVector.Y, minVector.Z }, hi = { maxVector.X, maxVector.Y, maxVector.Z };
            float[] p = { rayPosition.X, rayPosition.Y, rayPosition.Z }, d = { rayDirection.X, rayDirection.Y, rayDirection.Z };
            float tNear = 0f, tFar = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float a = Math.Min(lo[i], hi[i]), b = Math.Max(lo[i], hi[i]);
                if (d[i] == 0)
                {
                    if (p[i] < a || p[i] > b)
                        return false;
                    continue;
                }
                float t1 = (a - p[i]) / d[i], t2 = (b - p[i]) / d[i];
                tNear = Math.Max(tNear, Math.Min(t1, t2));
                tFar = Math.Min(tFar, Math.Max(t1, t2));
                if (!(tNear <= tFar))
                    return false;
            }
            return true;
        }

        /// <summary>Does the ray pos + t * dir (t >= 0) meet the sphere?</summary>
        public static bool SphereBoundProbe(Vector3 center, float radius, Vector3 rayPosition, Vector3 rayDirection)
        {
            Vector3 m = rayPosition;
            m.Subtract(center);
            float a = Vector3.Dot(rayDirection, rayDirection);
            float b = Vector3.Dot(m, rayDirection);
            float c = Vector3.Dot(m, m) - radius * radius;
            if (c <= 0)
                return true;
            if (b > 0 || a == 0)
                return false;
            return b * b - a * c >= 0;
        }

        /// <summary>Center of the vertices' bounds and the largest distance from it; position first in each vertex.</summary>
        public static float ComputeBoundingSphere(GraphicsStream pointsFvf, int numVertices, VertexFormats vertexFormat, out Vector3 center)
        {
            int stride = 12 + ((vertexFormat & VertexFormats.Normal) != 0 ? 12 : 0) + ((vertexFormat & VertexFormats.Texture1) != 0 ? 8 : 0);
            Vector3[] points = new Vector3[numVertices];
            BinaryReader reader = new BinaryReader(pointsFvf);
            for (int i = 0; i < numVertices; i++)
            {
                pointsFvf.Position = (long)i * stride;
                points[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
            center = new Vector3();
            if (numVertices == 0)
                return 0f;
            Vector3 lo = points[0], hi = points[0];
            foreach (Vector3 v in points)
            {
                lo = new Vector3(Math.Min(lo.X, v.X), Math.Min(lo.Y, v.Y), Math.Min(lo.Z, v.Z));
                hi = new Vector3(Math.Max(hi.X, v.X), Math.Max(hi.Y, v.Y), Math.Max(hi.Z, v.Z));
            }
            center = new Vector3((lo.X + hi.X) / 2, (lo.Y + hi.Y) / 2, (lo.Z + hi.Z) / 2);
            float radius = 0f;
            foreach (Vector3 v in points)
            {
                Vector3 r = v;
                r.Subtract(center);
                radius = Math.Max(radius, (float)Math.Sqrt(Vector3.Dot(r, r)));
            }
            return radius;
        }
    }

    public class DisplayMode
    {
        public int Width, Height;
        public Format Format;
    }

    public class AdapterInformation
    {
        public int Adapter;

        /// <summary>
        /// The size comes from the primary screen and Format stays Unknown, while the real adapter
        /// reports its own mode and format.
        /// </summary>
        public DisplayMode CurrentDisplayMode
        {
            get
            {
                DisplayMode mode = new DisplayMode();
                mode.Width = Screen.PrimaryScreen.Bounds.Width;
                mode.Height = Screen.PrimaryScreen.Bounds.Height;
                return mode;
            }
        }
    }

    public class AdapterListCollection
    {
        private readonly AdapterInformation adapter = new AdapterInformation();
        /// <summary>
        /// Every index returns the same adapter object, whose Adapter number stays 0.
        /// </summary>
        public AdapterInformation this[int index] { get { return adapter; } }
        public AdapterInformation Default { get { return adapter; } }
    }

    public static class Manager
    {
        public static readonly AdapterListCollection Adapters = new AdapterListCollection();
    }
}
