/*
 * Holds a Direct3D mesh with per-subset materials and textures, together with position, rotation
 * and scale state that SetupMatrices turns into a world matrix on each call. Create either builds
 * a textured sphere, loads a mesh from an embedded resource, or shares geometry and materials with
 * a given global mesh, giving it its own face texture cut from a sheet bitmap. Render draws one
 * subset per call and sets the material and texture only when told it is first. Create subscribes
 * to the device's Disposing event so the mesh is released along with the device. DeleteMesh
 * unsubscribes before disposing. A mesh marked as shared never releases the resources it borrowed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.IO;

using Microsoft.WindowsMobile.DirectX;
using Microsoft.WindowsMobile.DirectX.Direct3D;

namespace WelvaLio
{
	/// <summary>
	/// This class encapsulates a polygon mesh. Individual meshes may be loaded and rendered through
	/// the Common utility object, or custom mesh creation and rendering routines can be implemented
	/// within this class.
	/// </summary>
	public class PJMesh 
	{
		// The systemMemory mesh which is passed in is kept around. 
		// Stored with this mesh is a material and texture buffer for each submesh.
		private Mesh       systemMemoryMesh; // SysMem mesh, lives through resize
		private Material[] meshMaterials; // Materials for the mesh
		private BaseTexture[] meshTextures; // Textures for the mesh
		public PJMeshTypes MeshType = PJMeshTypes.Background;
		private bool       isGlobalMesh = false;

		/// <summary>
		/// One-based cell number in the 7x6 texture sheet that MakeSurfaceBMP cuts this mesh's face
		/// texture from.
		/// </summary>
		public int StoneNr = 0;

		/// <summary>
		/// Base position; the translation used is this plus the accumulated offset dx, dy, dz.
		/// </summary>
		public float x = 0.0F;
		public float y = 0.0F;
		public float z = 0.0F;

		/// <summary>
		/// Offsets added to the base position, grown by ddx, ddy, ddz times GameSpeed on each
		/// SetupMatrices call.
		/// </summary>
		public float dx = 0.0F;
		public float dy = 0.0F;
		public float dz = 0.0F;

		public float ddx = 0.0f;
		public float ddy = 0.0f;
		public float ddz = 0.0f;

		/// <summary>
		/// Base rotation angles in radians, with dxa, dya, dza as offsets that grow by ddxa, ddya,
		/// ddza times GameSpeed.
		/// </summary>
		public float xa = 0.0F;
		public float ya = 0.0F;
		public float za = 0.0F;

		public float dxa = 0.0F;
		public float dya = 0.0F;
		public float dza = 0.0F;
		
		public float ddxa = 0.0F;
		public float ddya = 0.0F;
		public float ddza = 0.0F;

		private bool isUsingMeshMaterials = true;


		public float scx = 1.0f;
		public float scy = 1.0f;
		public float scz = 1.0f;

		/// <summary>
		/// Filled by the bounding-sphere computation only when the mesh is loaded from a file; a
		/// shared mesh copies the radius but not the center.
		/// </summary>
		public Microsoft.WindowsMobile.DirectX.Vector3 ObjectCenter = new Vector3();
		public float ObjectRadius = 0.0F;

		public Mesh SystemMemoryMesh
		{
			get
			{
				return systemMemoryMesh;
			}
		}


		public Matrix meshMatrix = new Matrix();

		public Material[] MeshMaterials
		{
			get
			{
				return meshMaterials;
			}
		}
		public BaseTexture[] MeshTextures
		{
			get
			{
				return meshTextures;
			}
		}
		/// <summary>
		/// Assumes at least two textures, with slot 1 holding the back face shared by meshes built
		/// from a global mesh.
		/// </summary>
		public BaseTexture BackMeshTexture
		{
			get
			{
				return meshTextures[1];
			}
		}

		public bool IsUsingMaterials
		{
			get
			{
				return isUsingMeshMaterials;
			}
			set
			{
				isUsingMeshMaterials = value;
			}
		}
		public int NumberMaterials
		{
			get
			{
				return meshMaterials.Length;
			}
		}

		public BaseTexture GetTexture(int index)
		{
			return meshTextures[index];
		}

		public Material GetMaterial(int index)
		{
			return meshMaterials[index];
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public PJMesh() 
		{
		}

		/// <summary>
		/// Zeroes every offset and increment, but keeps the base position, base angles and scale.
		/// </summary>
		public void Reset()
		{
			this.ddxa = 0;
			this.ddya = 0;
			this.ddza = 0;
			this.dxa = 0;
			this.dya = 0;
			this.dza = 0;
			this.dx = 0;
			this.dy = 0;
			this.dz = 0;
			ddx = 0;
			ddy = 0;
			ddz = 0;
		}

		/// <summary>
		/// Returns the smallest power of two that is at least w, for example 100 gives 128 and any
		/// w of 1 or less gives 1.
		/// </summary>
		private static int NextPowerOfTwo(int w)
		{
			for(int i = 1;;i=i << 1)
			{
				if (w <= i)
					return i;

			}
		}

		/// <summary>
		/// The sheet is a 7-column by 6-row grid. StoneNr 9 becomes index 8, which is column 1, row
		/// 1. On a 700x600 sheet that cell is 100x100 and is stretched to 128x128.
		/// </summary>
		private static Bitmap MakeSurfaceBMP(int StoneNr, Bitmap tBmp)
		{
			StoneNr--;

			int xsize = tBmp.Width / 7;
			int ysize = tBmp.Height / 6;

			int bmpWidth = NextPowerOfTwo(xsize);
			int bmpHeight = NextPowerOfTwo(ysize);

            
			Bitmap surfaceBmp = new Bitmap(bmpWidth, bmpHeight);

			Graphics tGraph = Graphics.FromImage(surfaceBmp);

			Rectangle tArea = new Rectangle((StoneNr % 7) *xsize, (StoneNr/7) * ysize, xsize, ysize);
			Rectangle tDest = new Rectangle(0,0,bmpWidth, bmpHeight);

			tGraph.DrawImage(tBmp, tDest, tArea, GraphicsUnit.Pixel);
			tGraph.Dispose();

			return surfaceBmp;
		}
		/// <summary>
		/// Stretches the whole bitmap to power-of-two dimensions, so 300x200 becomes 512x256.
		/// </summary>
		private static Bitmap MakeBackBMP(Bitmap tBmp)
		{
			int bmpWidth = NextPowerOfTwo(tBmp.Width);
			int bmpHeight = NextPowerOfTwo(tBmp.Height);
            
			Bitmap surfaceBmp = new Bitmap(bmpWidth, bmpHeight);

			Graphics tGraph = Graphics.FromImage(surfaceBmp);

			Rectangle tArea = new Rectangle(0, 0, tBmp.Width, tBmp.Height);
			Rectangle tDest = new Rectangle(0,0,bmpWidth, bmpHeight);

			tGraph.DrawImage(tBmp, tDest, tArea, GraphicsUnit.Pixel);
			tGraph.Dispose();

			return surfaceBmp;
		}

		/// <summary>
		/// Builds a UV sphere whose vertices lie at radius/2 from the origin. For 10 slices and 10
		/// stacks this gives 121 vertices, 200 triangles and 600 indices.
		/// </summary>
		private static Mesh TexturedSphere(Device device, float radius, int slices, int stacks)
		{
			int numberVertices = (slices+1)*(stacks+1);
			int numberTriangles = (slices*stacks*2);
			int numberIndices = numberTriangles*3;
            
			Mesh tMesh;
			Array pBuffer;

			tMesh = new Mesh(numberTriangles, numberVertices,
				MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format, device);


			pBuffer = tMesh.VertexBuffer.Lock(0, typeof (CustomVertex.PositionNormalTextured), 0, tMesh.NumberVertices);
			int index2 = 0;

			for(int i=0; i <= slices; i++)
			{
				float theta = ((float)i / (float) slices) * (float)Math.PI * 2.0f;

				// For stacks = 10, j runs from -5 to 5, giving 11 rows with phi from -PI/2 to
				// PI/2.
				for(int j=-(stacks+1) / 2; j <= (stacks+1) / 2; j++)
				{
					CustomVertex.PositionNormalTextured pTempVert = new CustomVertex.PositionNormalTextured();

					float phi = ((float)j / (float)stacks) * (float)Math.PI * 1.0f;

					pTempVert.X = (float)(Math.Cos(theta) * radius / 2.0f) * (float) Math.Cos(phi);
					pTempVert.Z = (float)(Math.Sin(theta) * radius / 2.0f) * (float) Math.Cos(phi);
					pTempVert.Y = (float)(Math.Sin(phi) * radius / 2.0f);
                    
					// Projects the texture flat along Z: X and Y in [-radius/2, radius/2] map to
					// Tu and Tv in [0, 1], mirrored.
					pTempVert.Tu = 0.5f - pTempVert.X / radius;
					pTempVert.Tv = 0.5f - pTempVert.Y / radius;

					pBuffer.SetValue(pTempVert, index2++);
				}
			}
			tMesh.VertexBuffer.Unlock();

			pBuffer = tMesh.IndexBuffer.Lock(0, typeof (short),0, numberIndices);
			int index = 0;
			short v = 0;
			short w = 0;
			// Indices are 16-bit, so vertex numbers must stay below 32768.
			for(short i=0; i < slices; i++)
			{
				// v starts the column for slice i and w starts the next one. Each stack step emits
				// the quad as triangles (w, v, v+1) and (w, v+1, w+1).
				v = (short)((stacks+1) * i);
				w = (short)(v + stacks + 1);

				for(int j=0; j < stacks; j++)
				{
					pBuffer.SetValue(w, index++);
					pBuffer.SetValue(v, index++);
					pBuffer.SetValue((short)(v+1), index++);
	
					pBuffer.SetValue(w, index++);
					pBuffer.SetValue((short)(v+1), index++);
					pBuffer.SetValue((short)(w+1), index++);

					v++;
					w++;
				}
			}
			tMesh.IndexBuffer.Unlock();


			return tMesh;
		}

		public void Create(Device device, PJMeshTypes pMeshType, 
			Object filename, Bitmap textureBmp, int StoneNr)
		{
			this.Create(device, pMeshType, filename, textureBmp, StoneNr, null);
		}


		/// <summary>
		/// Create a PJMesh from file
		/// </summary>
		/// <param name="device"></param>
		/// <param name="filename"></param>
		public void Create(Device device, PJMeshTypes pMeshType, 
			Object filename, Bitmap textureBmp, int StoneNr,
			PJMesh pGlobalMesh) 
		{
			// Subscribes so that OnDeviceDisposing releases this mesh when the device goes away.
			device.Disposing += new EventHandler(this.OnDeviceDisposing);

			Stream tStream;
			Assembly tAssem = this.GetType().Assembly;
			MeshType = pMeshType;
			this.StoneNr = StoneNr;

			if (pMeshType == PJMeshTypes.ScoreBall)
			{
				if (pGlobalMesh == null)
				{
					Mesh tMesh = null;
					int tFileNr = (int)filename;
					tMesh = TexturedSphere(device, 25.0F, 10, 10);
					// Keeps a clone that carries normal and one texture coordinate set, then
					// disposes the generated sphere.
					this.systemMemoryMesh = tMesh.Clone(tMesh.Options.Value, tMesh.VertexFormat | VertexFormats.Texture1 | VertexFormats.Normal, device);
					tMesh.Dispose();
					tMesh = null;

					meshMaterials = new Material[1];
					meshMaterials[0] = new Material();
					meshTextures = new Texture[1];
					meshMaterials[0].Ambient = System.Drawing.Color.White;
					meshMaterials[0].Diffuse = System.Drawing.Color.White;
					meshTextures[0] = TextureLoader.FromStream(device, tAssem.GetManifestResourceStream("WelvaLio.D3D.Meshes.CLOUD2.JPG"));
				}
				else
				{
					// Shares the global mesh's geometry, materials and textures by reference.
					// isGlobalMesh then stops Dispose from releasing them.
					this.systemMemoryMesh = pGlobalMesh.SystemMemoryMesh;
					this.meshMaterials = pGlobalMesh.MeshMaterials;
					this.meshTextures = pGlobalMesh.MeshTextures;
					this.isGlobalMesh = true;
				}
			}
			else
			{
				Bitmap surfaceBitmap;
				if (pGlobalMesh != null)
				{
					this.systemMemoryMesh = pGlobalMesh.SystemMemoryMesh;
					this.meshMaterials = pGlobalMesh.meshMaterials;
					this.ObjectRadius = pGlobalMesh.ObjectRadius;
					// Gets its own texture array but writes into the material array shared with
					// the global mesh. Slot 0 gets this stone's face and slot 1 the shared back
					// texture, so at least two materials are required.
					this.meshTextures = new Texture[meshMaterials.Length];
						
					meshMaterials[0].Ambient = System.Drawing.Color.White;
					meshMaterials[0].Diffuse = System.Drawing.Color.White;
					surfaceBitmap = MakeSurfaceBMP(this.StoneNr, textureBmp);
					tStream = new MemoryStream();
					surfaceBitmap.Save(tStream, ImageFormat.Bmp);
					// Rewinds the stream so the texture loader reads from the start of the saved
					// bitmap.
					tStream.Position = 0;
					meshTextures[0] = TextureLoader.FromStream(device, tStream);
					tStream.Close();
					surfaceBitmap.Dispose();

					this.meshTextures[1] = pGlobalMesh.BackMeshTexture;
					this.isGlobalMesh = true;
				}
				else
				{
					tStream = tAssem.GetManifestResourceStream("WelvaLio.D3D.Meshes." + filename);
					// Load the mesh from the specified file
					string[] textureNames = null;
					this.systemMemoryMesh =	MeshLoader.LoadMesh(device, tStream, MeshFlags.SystemMemory,
						out meshMaterials, out textureNames);
					tStream.Close();

					VertexBuffer tBuff = systemMemoryMesh.VertexBuffer;
					GraphicsStream tStrm;
					try
					{
						// Locks the whole vertex buffer to compute the bounding sphere, which sets
						// ObjectRadius and ObjectCenter.
						tStrm = tBuff.Lock(0,0 , 0);
						this.ObjectRadius = Geometry.ComputeBoundingSphere(tStrm, systemMemoryMesh.NumberVertices, systemMemoryMesh.VertexFormat, out ObjectCenter);
						tBuff.Unlock();
					}
					finally
					{
						if (tBuff != null) tBuff.Dispose();
					}

	
					meshTextures = new Texture[meshMaterials.Length];
					for (int i = 0; i < meshMaterials.Length; i++)
					{
						meshMaterials[i].Ambient = System.Drawing.Color.White;
						meshMaterials[i].Diffuse = System.Drawing.Color.White;			
						
						// Texture names are matched on their first eight characters in upper case.
						// "CEDFENCE" gets the embedded fence image and every other name gets
						// textureBmp.
						string tStr = textureNames[i].ToUpper();
						if (tStr.Length > 8)
							tStr = tStr.Substring(0,8);

						switch(tStr)
						{
							case "CEDFENCE":
								meshTextures[i] = TextureLoader.FromStream(device, Assembly.GetExecutingAssembly().GetManifestResourceStream("WelvaLio.D3D.Meshes.cedfence2.JPG"));
							break;
							default:
								tStream = new MemoryStream();
								textureBmp.Save(tStream, ImageFormat.Bmp);
								tStream.Position = 0;
		
								meshTextures[i] = TextureLoader.FromStream(device, tStream);
								// Create a texture
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Each call first adds the increments, scaled by GameSpeed, to the offsets. With ddx = 0.1
		/// and GameSpeed = 2, three calls leave dx = 0.6, so the mesh sits at x + 0.6.
		/// </summary>
		public Matrix SetupMatrices(float GameSpeed)
		{
			this.dx += ddx * GameSpeed;
			this.dy += ddy * GameSpeed;
			this.dz += ddz * GameSpeed;

			this.dza += ddza * GameSpeed;
            
			// Rotations are applied in Z, X, Y order, then scale, then translation.
			this.meshMatrix = Matrix.RotationZ(za + dza);

			this.dxa += ddxa * GameSpeed;

			this.meshMatrix *= Matrix.RotationX(xa + dxa);

			this.dya += ddya * GameSpeed;

			this.meshMatrix *= Matrix.RotationY(ya + dya);

			// Skips the scaling multiply when the scale is uniform 1.
			if (scx != 1.0f || scy != 1.0f || scz !=1.0f)
				this.meshMatrix *= Matrix.Scaling(scx, scy, scz);

			this.meshMatrix *= Matrix.Translation(x + this.dx, y + this.dy, z + this.dz);

			return this.meshMatrix;

		}
		/// <summary>
		/// Draws subset pass. When isFirst is true and pass has a material, it sets that material
		/// and, if textures exist, the texture. It returns false once a texture was bound;
		/// otherwise it returns isFirst unchanged. A mesh with no geometry draws nothing.
		/// </summary>
		public bool Render(Device device, bool canDrawOpaque, bool canDrawAlpha, int pass, bool isFirst) 
		{
			if (systemMemoryMesh == null)
				return isFirst;

			bool sf = isFirst;
			if (isUsingMeshMaterials && pass < meshMaterials.Length) 
			{
				if (isFirst)
				{
					device.Material = MeshMaterials[pass];
				}
				if ((meshTextures != null) && (meshTextures.Length > 0))
				{
					if (isFirst)
					{
						device.SetTexture(0, meshTextures[pass]);
						sf = false;
					}
				}
			}
			systemMemoryMesh.DrawSubset(pass);

			return sf;
		}


		public void DeleteMesh(Device device) 
		{
			// Unsubscribes first so that disposing the device later does not call Dispose on this
			// mesh again.
			device.Disposing -= new EventHandler(this.OnDeviceDisposing);
			this.Dispose();
		}

		/// <summary>
		/// Free the local resources
		/// </summary>
		public void Dispose() 
		{
			// A mesh built from a global mesh drops nothing, since the global mesh owns the
			// geometry and materials.
			if (!isGlobalMesh)
			{
				if (meshTextures != null)
				{
					for(int i = 0; i < meshTextures.Length; i++)
					{
						if (meshTextures[i] != null)
							meshTextures[i] = null;
					}
				} 
				meshTextures = null;
				meshMaterials = null;

				if (systemMemoryMesh != null)
					systemMemoryMesh.Dispose();
				systemMemoryMesh = null;
			}

		}

		/// <summary>
		/// Called when the device is about to be disposed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDeviceDisposing(object sender, EventArgs e) 
		{
			// we don't own device (it's not created by us)
			// (we own systemMemoryMesh though)
			this.Dispose();

		}
	}
}
