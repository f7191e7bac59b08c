/*
 * Renders and animates a grid of game stones with Direct3D Mobile, plays game sounds, and turns
 * screen taps into grid coordinates. InitEngine must run first: it stores the level data and
 * creates the device. StartEngine then builds the scene from LevelData.currentTileSet, either as
 * one shared vertex/index buffer ("fast stones") or as one mesh per stone. After that,
 * OnFrameUpdate advances each stone's animation queue and world matrix, and Animate draws the
 * frame from those matrices. Resizes and the windowed re-create path reset the device and call
 * StartEngine again, raising IsBusy so the per-frame methods skip their work meanwhile.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.WindowsMobile.DirectX.Direct3D;
using Microsoft.WindowsMobile.DirectX;
using IxroRia;
using System.IO;

namespace WelvaLio
{
  public class PJRenderEngine
  {
    /// <summary>
    /// Left pixel offset used for every overlay text line drawn by Animate.
    /// </summary>
    private const int TextXBase = 3;
    /// <summary>
    /// Status text chosen by PrintScore and drawn 50 pixels above the bottom of the screen by
    /// Animate.
    /// </summary>
    public string ScoreLine = "";

    private Font mySpriteFont = new Font("Tahoma", 12.0F, FontStyle.Regular);
    /// <summary>
    /// World-space distance between neighbouring stone centres; the tile body spans -17..17 by
    /// -26..26, so each gap is 2 units. The constants 18 and 27 used with these are half a cell,
    /// centring the grid on the origin.
    /// </summary>
    private const int sizex = 36;
    private const int sizey = 54;

    /// <summary>
    /// Assigned by InitEngine; almost every other method reads it without a null check, so
    /// InitEngine must come first.
    /// </summary>
    protected PJLevelData LevelData;
    protected PJEngineDefaults EngineDefaults;

    protected int ScreenWidth;
    protected int ScreenHeight;
    protected int mBottomMargin;
    protected int DPIFactor;

    protected Control mControlOwner;

    /// <summary>
    /// While true, Animate and OnFrameUpdate return at once. Each method that sets it saves the old
    /// value and restores it at the end, so StartEngine calling ResetEngine leaves the outer value
    /// intact.
    /// </summary>
    private bool IsBusy;

    private Texture mySpriteTexture;
    private Sprite mySprite;

    private System.Drawing.Rectangle myTextureSize = new System.Drawing.Rectangle();
    private System.Drawing.Bitmap mySpriteBitmap;

    /// <summary>
    /// The device plus the fast-stones resources: a buffer of 348 vertices, the index list below,
    /// the body texture (backTexture) and the stone-picture atlas (mainTexture).
    /// </summary>
    private Device mainDevice = null;
    private IndexBuffer indexBuffer = null;
    private VertexBuffer vertexBuffer = null;
    private Texture mainTexture = null;
    private Texture backTexture = null;

    /// <summary>
    /// Indices 0-29 form 10 triangles over the 12 body vertices. Indices 30-59 form 10 more
    /// triangles (6 front, 4 back) over one 8-vertex picture block, chosen per stone through the
    /// base vertex in Animate.
    /// </summary>
    private static readonly short[] indices = new short[]{
      //  front face
      0,  1,  2,      0,  2,  3, 
      //  face 1
      3,  4,  5,      3,  5,  6, 
      //  face 2
      6,  7,  8,      6,  8,  9,
      //  face 3
      9,  10, 11,     9,  11,  0,
      //  back face
      0,  3, 6,     0,  6,  9,
      //  frontpic face
      4,  1,  0,    5,  1,  4,    5,  2,  1,    6,  2,  5,    6,  3,  2,    7,  3,  6,
      //  backpic face
      7,  0,  3,    4,  0,  7,    7,  5,  4,    6,  5,  7

    };

    /// <summary>
    /// Templates shared by new meshes: MasterTile in mesh mode, MasterSphere for the score balls
    /// made by BLINKSTONE.
    /// </summary>
    private PJMesh MasterTile = null;
    private PJMesh MasterSphere = null;

    /// <summary>
    /// One slot per entry of currentTileSet, row-major (index = y * LayoutX + x), null where no
    /// stone is shown. NextPhase may swap a slot for a score ball.
    /// </summary>
    private PJMesh[] MyTile = null;

    /// <summary>
    /// Camera position and look-at point. OnFrameUpdate moves X/Y toward their targets, so the
    /// camera starts at Y = 2 and drifts down to 0 during the first frames.
    /// </summary>
    private float ViewPointZ = -540;
    private float mainAspect = 1.33F;
    private float LookAtX = 0.0F;
    private float LookAtY = 0.0F;
    private float LookAtZ = -100.0F;
    private float ViewPointX = 0.0F;
    private float ViewPointXTarget = 0.0F;
    private float ViewPointY = 2.0F;
    private float ViewPointYTarget = 0.0F;
    private int TextYBase;
    public string FPS = "";
    private string elapsedMsg = "";
    private int frames, lastTickCount;
    /// <summary>
    /// Returns false when sound is off. HOVER is reported as played without any sound. If the tile
    /// set has no sample data for the id, the sound is instead looked up among the embedded
    /// resources by the enum member's name.
    /// </summary>
    public bool PlaySound(SoundIDs id, int x, int y, int z)
    {
      if (LevelData.GameDefaults.SoundOn)
      {
        if (id == SoundIDs.HOVER)
          return true;
        if (LevelData.TileSetSounds[(int)id] == null || LevelData.TileSetSounds[(int)id].rawdata == null)
        {
          PlaySound(id.ToString());
          return true;
        }
        return JCh.PlaySound(LevelData.TileSetSounds[(int)id].rawdata);
      }
      return false;
    }

    /// <summary>
    /// Loads an embedded WAV named "WelvaLio.Sounds.&lt;name&gt;.WAV", reads all of it into memory
    /// and hands the bytes to JCh.PlaySound. It returns false when no such resource exists.
    /// </summary>
    private bool PlaySound(string szSound)
    {
      // Get the assembly
      System.Reflection.Assembly asm = this.GetType().Assembly;
      Stream wr = asm.GetManifestResourceStream("WelvaLio.Sounds." + szSound + ".WAV");
      if (wr != null)
      {
        byte[] buffer = new byte[(int)wr.Length];
        wr.Read(buffer, 0, buffer.Length);
        wr.Close();
        return JCh.PlaySound(buffer);
      }
      return false;
    }

    public void ResetSoundEngine()
    {
    }

    public void StartSoundEngine()
    {
    }
    /// <summary>
    /// Runs on the buffer's Created event and is also called once right after construction, so the
    /// index data is always in place before the first draw.
    /// </summary>
    private void OnIndexBufferCreate(object sender, System.EventArgs e)
    {
      IndexBuffer buffer = (IndexBuffer)sender;
      buffer.SetData(indices, 0, 0);
    }

    /// <summary>
    /// Fills the whole buffer with 12 + 42 * 8 = 348 vertices. The first 12 make the tile body, 34
    /// x 52 units from z = -2 (front) to z = 6 (back), mapped onto backTexture. Each following
    /// block of 8 vertices is the front picture of one stone kind.
    /// </summary>
    private void OnCreateVertexBuffer(object sender, System.EventArgs e)
    {
      VertexBuffer vb = (VertexBuffer)sender;
      CustomVertex.PositionTextured[] verts = (CustomVertex.PositionTextured[])vb.Lock(0, 0);

      // Base Vertexes
      verts[0] = new CustomVertex.PositionTextured(-17.0f, 26.0f, 6.0F, 0.125F, 0.25F);
      verts[1] = new CustomVertex.PositionTextured(-17.0f, 26.0f, -2.0F, 0.125F, 0.0F);
      verts[2] = new CustomVertex.PositionTextured(17.0f, 26.0f, -2.0F, 0.375f, 0.0f);
      verts[3] = new CustomVertex.PositionTextured(17.0f, 26.0f, 6.0F, 0.375f, 0.25f);
      verts[4] = new CustomVertex.PositionTextured(17.0f, 26.0f, -2.0F, 0.5f, 0.25f);
      verts[5] = new CustomVertex.PositionTextured(17.0f, -26.0f, -2.0F, 0.5f, 0.75f);
      verts[6] = new CustomVertex.PositionTextured(17.0f, -26.0f, 6.0F, 0.375f, 0.75f);
      verts[7] = new CustomVertex.PositionTextured(17.0f, -26.0f, -2.0F, 0.375f, 1.0f);
      verts[8] = new CustomVertex.PositionTextured(-17.0f, -26.0f, -2.0F, 0.125f, 1.0f);
      verts[9] = new CustomVertex.PositionTextured(-17.0f, -26.0f, 6.0F, 0.125f, 0.75f);
      verts[10] = new CustomVertex.PositionTextured(-17.0f, -26.0f, -2.0F, 0.0f, 0.75f);
      verts[11] = new CustomVertex.PositionTextured(-17.0f, 26.0f, -2.0F, 0.0f, 0.25f);

      // Tile Vertexes
      int idx;
      float x, y;
      // The picture atlas is 7 columns by 6 rows, each cell 0.142 x 0.166 in texture space. For
      // example, ix = 9 is column 2, row 1, giving x = 0.284, y = 0.166 and a block starting at
      // vertex 12 + 72 = 84.
      for (int ix = 0; ix < 42; ix++)
      {
        // Where on the texture?
        x = (ix % 7) * 0.142f;
        y = (ix / 7) * 0.166F;

        // Outer Vertices
        idx = 12 + (ix * 8);
        verts[idx] = new CustomVertex.PositionTextured(-17.0f, 26.0f, -2.0F, x + 0.0f, y + 0.0f);
        verts[idx + 1] = new CustomVertex.PositionTextured(17.0f, 26.0f, -2.0F, x + 0.142f, y + 0.0f);
        verts[idx + 2] = new CustomVertex.PositionTextured(17.0f, -26.0f, -2.0F, x + 0.142f, y + 0.166f);
        verts[idx + 3] = new CustomVertex.PositionTextured(-17.0f, -26.0f, -2.0F, x + 0.0f, y + 0.166f);

        // Inner Vertices
        verts[idx + 4] = new CustomVertex.PositionTextured(-16.0f, 25.0f, -3.0F, x + 0.010F, y + 0.010F);
        verts[idx + 5] = new CustomVertex.PositionTextured(16.0f, 25.0f, -3.0F, x + 0.132F, y + 0.010F);
        verts[idx + 6] = new CustomVertex.PositionTextured(16.0f, -25.0f, -3.0F, x + 0.132F, y + 0.156F);
        verts[idx + 7] = new CustomVertex.PositionTextured(-16.0f, -25.0f, -3.0F, x + 0.010F, y + 0.156F);
      }

      // The buffer must be unlocked before the device can draw from it.
      vb.Unlock();
    }

    /// <summary>
    /// Counts calls and, once more than 1000 ms have passed since the last report, stores the count
    /// in FPS and restarts. For example, 31 calls within 1016 ms give "FPS: 31".
    /// </summary>
    protected void CalculateFrameRate()
    {
      ++frames;

      // Only update the frame rate every second
      int currentTickCount = Environment.TickCount;
      if (currentTickCount - lastTickCount > 1000)
      {
        // Store the current frames per second into the member var which will be used 
        // in the on paint command.
        int framerate = frames;
        // Reset the framecount to 0
        frames = 0;
        FPS = "FPS: " + framerate.ToString();
        // Get last rendered tick count.
        lastTickCount = currentTickCount;
      }
    }

    public PJRenderEngine()
    {
    }

    /// <summary>
    /// Saves the engine settings when the object is finalized, which relies on InitEngine having
    /// created EngineDefaults.
    /// </summary>
    ~PJRenderEngine()
    {
      this.EngineDefaults.Save();
    }

    /// <summary>
    /// Frees only the meshes: each stone mesh through DeleteMesh on the device, plus the two
    /// templates. The device, buffers and textures survive for StartEngine to reuse or replace.
    /// </summary>
    public void ResetEngine()
    {
      bool oldBusy = IsBusy;

      IsBusy = true;

      if (MyTile != null)
      {
        for (int i = 0; i < MyTile.Length; i++)
        {
          if (MyTile[i] != null)
          {
            MyTile[i].DeleteMesh(this.mainDevice);
            MyTile[i] = null;
          }
        }
      }
      if (MasterTile != null)
      {
        MasterTile.Dispose();
        MasterTile = null;
      }

      if (MasterSphere != null)
      {
        MasterSphere.Dispose();
        MasterSphere = null;
      }

      IsBusy = oldBusy;
    }

    /// <summary>
    /// Rebuilds the whole scene from the current level. It needs the device and LevelData from
    /// InitEngine and is re-run after every device reset or re-creation.
    /// </summary>
    public void StartEngine()
    {
      bool oldBusy = this.IsBusy;

      IsBusy = true;

      // Read before anything else, because it sets the length of MyTile further down.
      int totStones = LevelData.currentTileSet.Length;

      this.StartSoundEngine();

      this.ResetEngine();

      try
      {
        if (this.mySpriteBitmap != null) this.mySpriteBitmap.Dispose();
        // Draws a yellow frame on a 240 x 64 bitmap and loads it as a texture through an in-memory
        // BMP. Any failure in this block is swallowed, so the stones are still built.
        this.mySpriteBitmap = new System.Drawing.Bitmap(240, 64, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
        using (Graphics bg = Graphics.FromImage(this.mySpriteBitmap))
        using (Pen framePen = new Pen(Color.Yellow))
          bg.DrawRectangle(framePen, 2, 2, 232, 60);
        Stream bmpStream = new MemoryStream();
        this.mySpriteBitmap.Save(bmpStream, System.Drawing.Imaging.ImageFormat.Bmp);
        // it is possible to load a 240x64 non-power of 2 texture
        bmpStream.Position = 0;
        if (this.mySpriteTexture != null) this.mySpriteTexture.Dispose();
        this.mySpriteTexture = TextureLoader.FromStream(mainDevice, bmpStream);
        bmpStream.Close();
        this.myTextureSize.X = 0;
        this.myTextureSize.Y = 0;
        this.myTextureSize.Width = 240;
        this.myTextureSize.Height = 64;
        // make sure the bitmap object has the same size as the texture object!
        if (this.mySprite != null) this.mySprite.Dispose();
        this.mySprite = new Sprite(this.mainDevice);
      } 
      catch
      {
        ;
      }

      // Fast mode: the buffers are built once and kept across restarts (PJToggleFullscreen
      // disposes them). Both textures are reloaded every time.
      if (this.EngineDefaults.FastStones)
      {
        // Only one mesh needed, the vertexbuffer is used
        if (this.vertexBuffer == null)
        {
          // The size 42 * 8 + 12 matches the 348 vertices written by OnCreateVertexBuffer.
          this.vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionTextured), 42 * 8 + 12, mainDevice, 
            Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.SystemMemory);
          this.vertexBuffer.Created += new System.EventHandler(this.OnCreateVertexBuffer);
          this.OnCreateVertexBuffer(this.vertexBuffer, null);
        }

        if (this.indexBuffer == null)
        {
          this.indexBuffer = new IndexBuffer(typeof(short), indices.Length, mainDevice,
            Usage.WriteOnly, Pool.SystemMemory);
          this.indexBuffer.Created += new EventHandler(this.OnIndexBufferCreate);
          this.OnIndexBufferCreate(this.indexBuffer, null);
        }

        Stream myStream;
        if (this.backTexture != null) this.backTexture.Dispose();
        if (this.mainTexture != null) this.mainTexture.Dispose();
        this.backTexture = TextureLoader.FromStream(mainDevice, System.Reflection.Assembly.GetExecutingAssembly().
          GetManifestResourceStream("WelvaLio.D3D.Meshes.cedfence2.JPG"));
        // Takes the level's stone picture, re-encodes it as BMP and loads it as the atlas. Any
        // failure falls back to an embedded picture.
        try
        {
          myStream = new MemoryStream();
          LevelData.TileSetImages[(int)ImageIDs.TILEPIC].Save(myStream, System.Drawing.Imaging.ImageFormat.Bmp);
          myStream.Position = 0;
          this.mainTexture = TextureLoader.FromStream(mainDevice, myStream);
        }
        catch
        {
          this.mainTexture = TextureLoader.FromStream(mainDevice, System.Reflection.Assembly.GetExecutingAssembly().
            GetManifestResourceStream("WelvaLio.Pictures.Mahjongg.jpg"));
        }

      }
      else
      {
        // Mesh mode. The index (CurrentLevel / MAXROUNDS) % 2 alternates the mesh file per block
        // of MAXROUNDS levels; with MAXROUNDS of 4, levels 4-7 get 1 and so load the box mesh.
        this.MasterTile = new PJMesh();
        // Create the Tile - here we use a special mesh, if we are at a special level!
        int specialLevel = (LevelData.GameState.CurrentLevel / LevelData.MAXROUNDS) % 2;
        switch (specialLevel)
        {
          case 1:
            this.MasterTile.Create(this.mainDevice, PJMeshTypes.Tile, "TileBox2ppc.x", LevelData.TileSetImages[(int)ImageIDs.TILEPIC], -1);
            break;
          default:
            this.MasterTile.Create(this.mainDevice, PJMeshTypes.Tile, "Tile16ppc.x", LevelData.TileSetImages[(int)ImageIDs.TILEPIC], -1);
            break;
        }
      }

      // Built in both modes, because BLINKSTONE score balls are cloned from it.
      this.MasterSphere = new PJMesh();

      // Create the Sphere
      this.MasterSphere.Create(this.mainDevice, PJMeshTypes.ScoreBall, 2, LevelData.TileSetImages[(int)ImageIDs.TILEPIC], 10);


      // Create each "stone"
      this.MyTile = new PJMesh[totStones];
      this.MyTile.Initialize();
      for (int cint = 0; cint < totStones; cint++)
      {
        // A StoneNr of 0 means an empty cell, which keeps a null slot. Every real stone gets a
        // fresh queue holding only NEWSTONE, so it flies in from a random offset.
        if (LevelData.currentTileSet[cint].StoneNr > 0)
        {
          this.SpawnTile(cint);
          // setting animation mode
          LevelData.currentTileSet[cint].AnimData.Clear();
          LevelData.currentTileSet[cint].AddAnimation(AnimTasks.NEWSTONE);
        }
      }
      this.IsBusy = oldBusy;

    }

    /// <summary>
    /// Places a stone at its grid cell. With LayoutX = 8, LayoutY = 6 and TileNo = 10 (column 2,
    /// row 1): x = 72 - (144 - 18) = -54 and y = 162 - (54 + 27) = 81. Column 0 lands at -126 and
    /// column 7 at 126. In fast mode only the position and StoneNr are recorded; StoneNr later
    /// picks the atlas block.
    /// </summary>
    public void SpawnTile(int TileNo)
    {
      // Create a new stone
      this.MyTile[TileNo] = new PJMesh();
      this.MyTile[TileNo].y = 0;
      this.MyTile[TileNo].x = sizex * (TileNo % LevelData.GameState.LayoutX) - (LevelData.GameState.LayoutX * sizex / 2 - 18);
      this.MyTile[TileNo].y = sizey * (LevelData.GameState.LayoutY / 2) - ((sizey * (TileNo / LevelData.GameState.LayoutX)) + 27);
      this.MyTile[TileNo].StoneNr = LevelData.currentTileSet[TileNo].StoneNr;
      if (!this.EngineDefaults.FastStones)
        this.MyTile[TileNo].Create(this.mainDevice, PJMeshTypes.Tile, "TileBox2ppc.x", LevelData.TileSetImages[(int)ImageIDs.TILEPIC],
          LevelData.currentTileSet[TileNo].StoneNr, this.MasterTile);
    }


    /// <summary>
    /// Stores the owner, level data and settings, then creates a windowed device with a 16-bit
    /// depth buffer. The scene itself is left for StartEngine. topMargin becomes the top line for
    /// overlay text.
    /// </summary>
    public void InitEngine(Control owner, string AppPath, PJLevelData tLevelData, int topMargin, int bottomMargin, int leftMargin, int rightMargin, int DPIFactor)
    {
      TextYBase = topMargin;

      bool oldBusy = this.IsBusy;

      IsBusy = true;

      this.EngineDefaults = new PJEngineDefaults(AppPath);

      this.mControlOwner = owner;
      LevelData = tLevelData;


      this.mBottomMargin = bottomMargin;

      PresentParameters pp = new PresentParameters();
      /* Initialize the presentation parameters for windowed mode */
      pp.Windowed = true;
      pp.SwapEffect = SwapEffect.Discard;
      pp.AutoDepthStencilFormat = DepthFormat.D16;
      pp.EnableAutoDepthStencil = true;

      /* Create device */
      this.mainDevice = new Device(0, DeviceType.Default, owner, CreateFlags.None, pp);

      this.mainDevice.DeviceReset += new System.EventHandler(this.OnDeviceReset);
      // Applied once by hand here, because the DeviceReset handler only runs on later resets.
      this.OnDeviceReset(this.mainDevice, null);
      IsBusy = oldBusy;

    }
    /// <summary>
    /// Re-applies depth testing and culling, which a reset clears. Fast mode culls clockwise
    /// triangles and mesh mode counter-clockwise ones, matching the winding of each geometry
    /// source.
    /// </summary>
    private void OnDeviceReset(object sender, System.EventArgs e)
    {
      Device device = (Device)sender;

      device.RenderState.ZBufferEnable = true;
      if (this.EngineDefaults.FastStones)
        device.RenderState.CullMode = Cull.Clockwise;
      else
        device.RenderState.CullMode = Cull.CounterClockwise;
    }

    public void InvalidateOwner()
    {
      this.mControlOwner.Invalidate();
    }
    /// <summary>
    /// Draws one frame unless the engine is busy or the game is not running. The order is lights
    /// and camera, clear, BeginScene, stones, overlay text, EndScene, Present; the stones use the
    /// matrices OnFrameUpdate last built.
    /// </summary>
    public void Animate(double elapsedTime)
    {
      if (this.IsBusy)
        return;

      if (this.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS)
        return;

      bool begunScene = false;

      if (this.EngineDefaults.ShowFPS)
        this.CalculateFrameRate();

      // Recomputed every frame so a resize changes the projection at once.
      this.mainAspect = (float)this.ScreenWidth / (float)this.ScreenHeight;

      // build out up vectors
      Vector3 vecView = new Vector3(ViewPointX,ViewPointY,ViewPointZ);
      Vector3 vecLook = new Vector3(LookAtX,LookAtY,LookAtZ);

      // set the camera for our scene
      // is there any lights?
      bool hasLights = false;
      // A directional light is used only if the settings ask for it and the device supports one.
      // Otherwise lighting is switched off and white ambient shows textures at full brightness.
      if (this.EngineDefaults.LightsOn)
      {
        //  see if we have enough lights to deal with
        if (this.mainDevice.DeviceCaps.VertexProcessingCaps.SupportsDirectionalLights && this.mainDevice.DeviceCaps.MaxActiveLights != 0)
        {
          // configure and enable a light
          this.mainDevice.Lights[0].Type = LightType.Directional;
          this.mainDevice.Lights[0].Diffuse = Color.White;
          // The light sits at twice the camera's X/Y offset, at z = -50, and points at the look-at
          // point.
          this.mainDevice.Lights[0].Position = new Vector3(ViewPointX*2, ViewPointY*2, -50);
          this.mainDevice.Lights[0].Direction = new Vector3(LookAtX - ViewPointX*2, LookAtY - ViewPointY*2, LookAtZ + 50);
          this.mainDevice.Lights[0].Range = 70.0f;
          this.mainDevice.Lights[0].Enabled = true;
          hasLights = true;
        }
      }

      if (!hasLights)
      {
        this.mainDevice.RenderState.Ambient = Color.White;
        this.mainDevice.RenderState.Lighting = false;
      } 
      else
      {
        this.mainDevice.RenderState.Lighting = true;
        // In night vision the ambient is black, so only faces hit by the directional light stay
        // visible.
        if (!this.EngineDefaults.NighVisionOn)
          this.mainDevice.RenderState.Ambient = Color.Gray;
        else
          this.mainDevice.RenderState.Ambient = Color.Black;
      }

      // 45-degree field of view with near and far planes at 5 and 2000.
      this.mainDevice.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI/4, this.mainAspect, 5.0f, 2000.0f);
      this.mainDevice.Transform.View = Matrix.LookAtLH(vecView, vecLook, new Vector3(0.0f, 1.0f, 0.0f));

      // Clear the backbuffer
      this.mainDevice.Clear(ClearFlags.Target | ClearFlags.ZBuffer, this.EngineDefaults.BackColor, 1.0f, 0);
      // Begin the scene

      begunScene = true;
      this.mainDevice.BeginScene();

	  bool firstObject;
      // Fast mode draws in three passes grouped by texture: every tile body, then every picture
      // face, then the score balls through their own meshes. Each texture is set only once per
      // frame.
      if (this.EngineDefaults.FastStones)
      {
        // Set the textures
        this.mainDevice.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
        // With lights, the texture colour is multiplied by the lit vertex colour; without them, it
        // is used as is.
        if (hasLights)
        {
          this.mainDevice.TextureState[0].ColorOperation = TextureOperation.Modulate;
          this.mainDevice.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
        }
        else
          this.mainDevice.TextureState[0].ColorOperation = TextureOperation.SelectArg1;
          
        this.mainDevice.TextureState[0].AlphaOperation = TextureOperation.Disable;

        // Set the vertices to render
        this.mainDevice.SetStreamSource(0, vertexBuffer, 0);
        this.mainDevice.Indices = indexBuffer;

        // First texture is the back/selected picture
        this.mainDevice.SetTexture(0, backTexture);

        int it;
		for (it = 0; it<this.MyTile.Length; it++) 
        {
          if ((this.MyTile[it] != null) && (this.MyTile[it].MeshType != PJMeshTypes.ScoreBall))
          {
            this.mainDevice.Transform.World = this.MyTile[it].meshMatrix;
            // Indices 0-29 over vertices 0-11: the 10 body triangles.
            this.mainDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 12, 0, 10);
          }
        }

        // Second image is the front picture
        this.mainDevice.SetTexture(0, mainTexture);
        
        for (it = 0; it<this.MyTile.Length; it++) 
        {
          if ((this.MyTile[it] != null) && (this.MyTile[it].MeshType != PJMeshTypes.ScoreBall))
          {
            this.mainDevice.Transform.World = this.MyTile[it].meshMatrix;
            // The base vertex selects this stone's 8-vertex picture block: StoneNr 1 starts at 12
            // and StoneNr 5 at 12 + 32 = 44. Indices 30-59 draw its 10 face triangles, so StoneNr
            // must lie in 1..42.
            this.mainDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 12 + ((this.MyTile[it].StoneNr - 1) * 8), 0, 8, 30, 10);
          }
        }

        for (it=0; it<this.MyTile.Length; it++) 
        {
          if ((this.MyTile[it] != null) && (this.MyTile[it].MeshType == PJMeshTypes.ScoreBall))
          {
            this.mainDevice.Transform.World = this.MyTile[it].meshMatrix;
            this.MyTile[it].Render(this.mainDevice, true, true, 0, true);
          }
        }
      }
      else
      {
        // Mesh mode renders every mesh twice, with pass argument 0 and then 1. In the second loop
        // each call's return value feeds the next call's last argument, starting from true.
        bool firstObject1 = true;
        for (int ii=0; ii<this.MyTile.Length; ii++) 
        {
          if (this.MyTile[ii]!=null)
          {
            this.mainDevice.Transform.World = this.MyTile[ii].meshMatrix;
            firstObject1 = this.MyTile[ii].Render(this.mainDevice, true, true, 0, true);
          }

        }
        firstObject = true;
        for (int ii=0; ii<this.MyTile.Length; ii++) 
        {
          if (this.MyTile[ii]!=null)
          {
            this.mainDevice.Transform.World = this.MyTile[ii].meshMatrix;
            firstObject = this.MyTile[ii].Render(this.mainDevice, true, true, 1, firstObject);
          }
        }
      }
      if (this.EngineDefaults.ShowFPS)
      {
        // Asks for the frame rate at the top margin plus 5 and the elapsed time plus 25 pixels.
        elapsedMsg = string.Format("{0}",elapsedTime);
        this.Draw2DText(0, this.FPS, TextXBase+1, this.TextYBase+5, Color.Yellow, false);
        this.Draw2DText(0, elapsedMsg, TextXBase+1, this.TextYBase+25, Color.Yellow, false);
      }
      this.Draw2DText(0, this.ScoreLine, TextXBase, this.ScreenHeight-50, Color.Yellow, false);

      // Challenge mode lists one row per player, 12 pixels apart. The name is left-aligned in 16
      // characters and the score in 7. Yellow marks the player at index chalwer and overrides
      // lavender (out of play) and green.
      if (this.LevelData.GameState.CurrentMode == GameModis.PL_CHALL)
      {
        for (int i = 0; i < this.LevelData.GameState.mPlayers; i++)
        {
          Color c = Color.LawnGreen;
          if (!this.LevelData.GameState.Player[i].isAlive)
            c = Color.Lavender;
          if (i == this.LevelData.GameState.chalwer)
            c = Color.Yellow;
          Draw2DText(1, string.Format("{0,-16}", this.LevelData.GameState.Player[i].ScoreRecord.PlayerName),
            this.ScreenWidth - 150, this.TextYBase + 5 + (12 * i), c, true);
          Draw2DText(1, string.Format(": {0,-7}", this.LevelData.GameState.Player[i].ScoreRecord.Score), 
            this.ScreenWidth - 50, this.TextYBase + 5 + (12 * i), c, true);
        }
      }

      if (begunScene)
        this.mainDevice.EndScene();
      this.mainDevice.Present();

    }

    private void Draw2DText(int useFont, string text, int x, int y, Color c, bool bShadow)
    {
      return;
    }


    /// <summary>
    /// Returns the index of the first object in array order whose bounds the pixel's ray hits, not
    /// the nearest one. It returns -1 on a miss or when there is no device.
    /// </summary>
    protected int SelectObject(int X, int Y, PJMesh[] objectList)
    {
      if (this.mainDevice == null)
        return -1;

      // Build projection and view matrix
      Vector3 vecView = new Vector3(ViewPointX,ViewPointY,ViewPointZ);
      // Near and far differ from Animate's 5 and 2000, but the field of view and aspect match, so
      // each pixel still maps to the same ray.
      Matrix matProj = Matrix.PerspectiveFovLH((float)Math.PI/4, this.mainAspect, 1.0f, 5000.0f);
      Matrix matView = Matrix.LookAtLH(vecView, 
        new Vector3(LookAtX,LookAtY,LookAtZ), 
        new Vector3(0.0f,1.0f,0.0f));

      bool found = false;
      int idx = -1;

      Vector3 upperLeft = new Vector3(17.0f, 26.0f, -2.0F);
      Vector3 lowerRight = new Vector3(-17.0f, -26.0f, 6.0F);

      for (int o = 0; o < objectList.Length; o++)
      { 
        if (objectList[o] != null)
        {
          Vector3 pos = new Vector3(X, Y, 0.0f);
          Vector3 dir = new Vector3(X, Y, 1.0f);

          // Unprojecting with the object's own world matrix gives the ray in its local space. The
          // point at depth 0 is the origin, and the point at depth 1 minus it is the direction.
          pos = Vector3.Unproject(pos, this.mainDevice.Viewport, matProj, matView, objectList[o].meshMatrix);
          dir = Vector3.Unproject(dir, this.mainDevice.Viewport, matProj, matView, objectList[o].meshMatrix);
          dir.Subtract(pos);

          // Do collision test
          if (this.EngineDefaults.FastStones)
          {
            // The fixed box is the fast-mode tile body: corners (-17, -26, -2) and (17, 26, 6).
            // Mesh mode tests each mesh's bounding sphere instead.
            found = Geometry.BoxBoundProbe(lowerRight, upperLeft, pos, dir);
          }
          else
          {
            found = Geometry.SphereBoundProbe(objectList[o].ObjectCenter, objectList[o].ObjectRadius, pos, dir);
          }
			
          if (found)
          {
            idx = o;
            break;
          }
        }
      }
      return idx;
    }



    /// <summary>
    /// Advances the scene by one step: camera easing, each stone's animation, removal of finished
    /// stones, then fresh world matrices.
    /// </summary>
    public void OnFrameUpdate(double elapsedTime)
    {
      if (this.IsBusy)
        return;

      if (this.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS)
        return;

      // The step is elapsed time scaled by GameSpeed and capped at 1, so a long stall still moves
      // things by at most one unit step.
      float defTime = (float)elapsedTime * this.EngineDefaults.GameSpeed;
      if (defTime > 1.0F) /* never faster than 30 frames */
        defTime = 1.0F;

      // Moves toward the target by FloatSpeed * step and clamps on overshoot. For X = 0, target
      // 10, speed 4 and step 1, the values are 4, 8, then 10 instead of 12.
      if (this.ViewPointX != this.ViewPointXTarget)
      {
        if (this.ViewPointX > this.ViewPointXTarget)
        {
          this.ViewPointX -= this.EngineDefaults.FloatSpeed * defTime;
          if (this.ViewPointX < this.ViewPointXTarget)
            this.ViewPointX = this.ViewPointXTarget;
        }
        else
        {
          this.ViewPointX += this.EngineDefaults.FloatSpeed * defTime;
          if (this.ViewPointX > this.ViewPointXTarget)
            this.ViewPointX = this.ViewPointXTarget;
        }
      }

      if (this.ViewPointY != this.ViewPointYTarget)
      {
        if (this.ViewPointY > this.ViewPointYTarget)
        {
          this.ViewPointY -= this.EngineDefaults.FloatSpeed * defTime;
          if (this.ViewPointY < this.ViewPointYTarget)
            this.ViewPointY = this.ViewPointYTarget;
        }
        else
        {
          this.ViewPointY += this.EngineDefaults.FloatSpeed * defTime;
          if (this.ViewPointY > this.ViewPointYTarget)
            this.ViewPointY = this.ViewPointYTarget;
        }
      }

      // iterate over all stones
      for (int x = 0; x < LevelData.GameState.LayoutX; x++)
      {
        for (int y = 0; y < LevelData.GameState.LayoutY; y++)
        {
          // The cell is read through the sx1/sy1 offsets, while the mesh slot is passed by
          // reference so NextPhase can replace or create it.
          PJTiles Tile = LevelData.GetTile(x - LevelData.sx1, y - LevelData.sy1);
          this.NextPhase(Tile, ref this.MyTile[(y * LevelData.GameState.LayoutX) + x]);
          // Only the head of the queue is dropped when it has ENDED, so at most one entry leaves
          // per frame.
          if (Tile.AnimData.Count > 0)
          {
            AnimationData adat = (AnimationData)Tile.AnimData[0];
            if (adat.inUse == AnimStates.ENDED)
              Tile.AnimData.Remove(adat);
          }
          if (Tile.AnimData.Count == 0)
          {
            // A stone that is gone (0) or numbered 1000 or more loses its mesh only once its queue
            // is empty, so removal animations finish first.
            if ((Tile.StoneNr == 0) || (Tile.StoneNr >= 1000))
            {
              if (this.MyTile[(y * LevelData.GameState.LayoutX) + x] != null)
              {
                this.MyTile[(y * LevelData.GameState.LayoutX) + x].DeleteMesh(this.mainDevice);
                this.MyTile[(y * LevelData.GameState.LayoutX) + x] = null;
              }
            }
          }
        }
      }
      for (int x = 0; x < this.MyTile.Length; x++)
      {
        if (this.MyTile[x] != null)
        {
          // Builds meshMatrix, which Animate and SelectObject both read.
          this.MyTile[x].SetupMatrices(defTime);
        }
      }
    }

    /// <summary>
    /// Y is inverted and Z is halved and inverted; for deltaz = 100, LookAtZ goes from -100 to
    /// -150. A move that would leave -2500..2500 keeps the old Z.
    /// </summary>
    public void SetLookAt(float deltax, float deltay, float deltaz)
    {
      this.LookAtX += deltax;
      this.LookAtY += (deltay * -1.0f);
      float saveZ = this.LookAtZ;
      this.LookAtZ += deltaz * -0.5f;
      if ((this.LookAtZ > 2500.0F) || (this.LookAtZ < -2500.0F))
        this.LookAtZ = saveZ;
    }

    /// <summary>
    /// Same rules as SetLookAt for the camera. The targets are set to the new X/Y so OnFrameUpdate
    /// does not ease the camera back.
    /// </summary>
    public void SetDistance(float deltax, float deltay, float deltaz)
    {

      this.ViewPointX += deltax;
      this.ViewPointY += (deltay * -1.0f);
      this.ViewPointXTarget = this.ViewPointX;
      this.ViewPointYTarget = this.ViewPointY;
      float saveZ = this.ViewPointZ;
      this.ViewPointZ += (deltaz * -0.5f);
      if ((this.ViewPointZ > 2500.0F) || (this.ViewPointZ < -2500.0F))
        this.ViewPointZ = saveZ;
    }

    /// <summary>
    /// Only X and Y get targets, which OnFrameUpdate eases toward; Z is left as it is.
    /// </summary>
    public void SetDistanceAbs(float targetX, float targetY, float targetZ)
    {

      this.ViewPointXTarget = targetX;
      this.ViewPointYTarget = targetY;
    }

    /// <summary>
    /// Takes a pixel in x/y and, on a hit, overwrites them with the stone's grid cell, relying on
    /// MyTile and currentTileSet sharing indices. On a miss both become -1 and false is returned.
    /// </summary>
    public bool GetStoneCoordsFromScreenPixels(ref int x, ref int y)
    {

      int nr = this.SelectObject(x, y, this.MyTile);
      if (nr >= 0)
      {
        x = LevelData.currentTileSet[nr].X - LevelData.sx1;
        y = LevelData.currentTileSet[nr].Y - LevelData.sy1;
        return true;
      }
      x = -1;
      y = -1;
      return false;
    }

    private bool OptimizeImages(int idx, int xl, int yl)
    {
      return true;
    }

    /// <summary>
    /// Windowed only. The first call just records the size; a later call with a different size
    /// resets the device and rebuilds the scene. Always returns false.
    /// </summary>
    public bool SetScreenSize(Control owner, Graphics pdc, int Width, int Height, int BottomMargin)
    {
      if (!this.EngineDefaults.IsFullScreen)
      {
        if (this.ScreenWidth > 0 && this.ScreenHeight > 0)
        {
          // It's a resize - check if the mainDevice needs to be reset
          if (((this.ScreenWidth != Width) || (this.ScreenHeight != Height)))  {
            // Send reset if changed!
            PresentParameters pp = new PresentParameters();
            // Initialize the presentation parameters for windowed mode
            pp.Windowed = true;
            pp.SwapEffect = SwapEffect.Discard;
            pp.AutoDepthStencilFormat = DepthFormat.D16;
            pp.EnableAutoDepthStencil = true;
            this.mainDevice.Reset(pp);
            this.StartEngine();
          }          
        }
        this.ScreenWidth = Width;
        this.ScreenHeight = Height;
      }

      this.mBottomMargin = BottomMargin;

      return false;

    }

    public void RecalcStonesSizes(bool ClearAnis)
    {
    }

    public void MaxStone()
    {
    }

    public bool ShowStoneTip(bool ShowTips, int StoneNr, int CliX, int CliY)
    {
      return false;
    }

    public bool OptionDlg()
    {
      return false;
    }

    public bool HasOptions
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Compares against the owner's client area and stores the new size before the reset. A first
    /// call while the size is still 0 therefore resets too.
    /// </summary>
    public void HandleResize(Control pOwner)
    {
      if (!this.EngineDefaults.IsFullScreen)
      {
        if (this.ScreenWidth != pOwner.ClientRectangle.Width ||
          this.ScreenHeight != pOwner.ClientRectangle.Height)
        {
          this.ScreenWidth = pOwner.ClientRectangle.Width;
          this.ScreenHeight = pOwner.ClientRectangle.Height;
          PresentParameters pp = new PresentParameters();
          // Initialize the presentation parameters for windowed mode
          pp.Windowed = true;
          pp.SwapEffect = SwapEffect.Discard;
          pp.AutoDepthStencilFormat = DepthFormat.D16;
          pp.EnableAutoDepthStencil = true;
          this.mainDevice.Reset(pp);
          this.StartEngine();
        }
      }
    }

    /// <summary>
    /// Reports the resolution of the default adapter's current display mode.
    /// </summary>
    public void GetScreenSize(out int W, out int H)
    {
      // Retrieve the current Adapter / Display mode information
      DisplayMode dispMode = Manager.Adapters[0].CurrentDisplayMode;
      Format adapterFormat = dispMode.Format;

      int adapter = Manager.Adapters.Default.Adapter;

      W = Manager.Adapters[adapter].CurrentDisplayMode.Width;
      H = Manager.Adapters[adapter].CurrentDisplayMode.Height;
    }

    /// <summary>
    /// Whatever ToFull is, this disposes the device and makes a new windowed one, clears
    /// IsFullScreen, rebuilds the scene and returns false.
    /// </summary>
    public bool PJToggleFullscreen(Control owner, bool ToFull)
    {
      bool oldBusy = this.IsBusy;

      IsBusy = true;

      if (this.mainDevice != null)
      {
        this.mainDevice.Dispose();
        this.mainDevice = null;
        // the buffers belong to the old device: StartEngine makes them anew for the new one
        if (this.vertexBuffer != null) this.vertexBuffer.Dispose();
        if (this.indexBuffer != null) this.indexBuffer.Dispose();
        this.vertexBuffer = null;
        this.indexBuffer = null;
      }

      // Retrieve the current Adapter / Display mode information
      DisplayMode dispMode = Manager.Adapters[0].CurrentDisplayMode;
      Format adapterFormat = dispMode.Format;

      int adapter = Manager.Adapters.Default.Adapter;

      float xW = Manager.Adapters[adapter].CurrentDisplayMode.Width;
      float xH = Manager.Adapters[adapter].CurrentDisplayMode.Height;
      // Only a starting value; Animate recomputes the aspect from ScreenWidth/ScreenHeight every
      // frame.
      this.mainAspect = xW / xH;
      bool retval = false;

      // Device state would normally be set here
      PresentParameters present_params = new PresentParameters();
      present_params.Windowed = true;
      this.EngineDefaults.IsFullScreen = false;
      this.ScreenWidth = owner.ClientRectangle.Width;
      this.ScreenHeight = owner.ClientRectangle.Height;

      retval = false;

      // Default all other parameters
      present_params.SwapEffect = SwapEffect.Discard;
      present_params.AutoDepthStencilFormat = DepthFormat.D16;
      present_params.EnableAutoDepthStencil = true;

      /* Create device */
      this.mainDevice = new Device(0, DeviceType.Default, owner, CreateFlags.None, present_params);

      this.mainDevice.DeviceReset += new System.EventHandler(this.OnDeviceReset);
      this.OnDeviceReset(this.mainDevice, null);
      this.StartEngine();
      IsBusy = oldBusy;
      return retval;
    }


    /// <summary>
    /// Steps one stone's animation queue through STARTED, INANIM, ENDING and ENDED, using the
    /// mesh's offsets (d*) and the per-step changes (dd*) the checks read. Entries after the first
    /// that are marked unique are skipped. OnFrameUpdate removes ended entries from the head.
    /// Returns false only for an empty queue.
    /// </summary>
    protected bool NextPhase(PJTiles Tile, ref PJMesh GTile)
    {
      int cNo = -1;

      if (Tile.AnimData.Count == 0)
        return false;

      foreach(AnimationData adata in Tile.AnimData)
      {
        cNo++;
        if (cNo>0 && adata.bUniqueAnim)
          continue;
        // if no mesh then remove animation
        if (GTile == null)
        {
          if (adata.AnimTask != AnimTasks.BLINKSTONE)
          {
            adata.inUse = AnimStates.ENDED;
            continue;
          }
        }
        //
        // start up
        //
        if (adata.inUse == AnimStates.STARTED)
        {
          switch(adata.AnimTask)
          {
            case AnimTasks.SELECTSTONE:
              GTile.ddz = -15.0f;
              break;
            // Spins the stone: LEFT/RIGHT about the Y axis at ±0.5 per step, UP/DOWN and any other
            // direction about the X axis.
            case AnimTasks.MARKSTONE:
              switch(adata.AnimType)
              {
                case AnimDirections.LEFT:
                  GTile.ddya = 0.5f;
                  break;
                case AnimDirections.RIGHT:
                  GTile.ddya = -0.5f;				
                  break;
                case AnimDirections.UP:
                  GTile.ddxa = 0.5f;		
                  break;
                case AnimDirections.DOWN:			
                  GTile.ddxa = -0.5f;			
                  break;
                default:
                  GTile.ddxa = 0.5f;
                  break;
              }
              break;
            case AnimTasks.FLASHSTONE:
              GTile.ddz = -30.0f;
              break;
            // Random offsets: x and y in -500..499, z in -1000..-1, and angles in -2..1.99. Each
            // change is about the offset divided by -30; for dx = 300, ddx = -10, so it reaches 0
            // after 30 steps.
            case AnimTasks.NEWSTONE:
              GTile.dy = JCh.Rnd.Next(1000) - 500;
              GTile.ddy = GTile.dy/-30;
              GTile.dx = JCh.Rnd.Next(1000) - 500;
              GTile.ddx = GTile.dx/-30;
              GTile.dz = (JCh.Rnd.Next(1000)) - 1000;
              GTile.ddz = GTile.dz/-30;
              GTile.dxa = (JCh.Rnd.Next(400)/100f) - 2;
              GTile.ddxa = GTile.dxa/-30;
              GTile.dya = (JCh.Rnd.Next(400)/100f) - 2 ;
              GTile.ddya = GTile.dya/-30;
              GTile.dza = (JCh.Rnd.Next(400)/100f) - 2;
              GTile.ddza = GTile.dza/-30;
              break;
            // Flies the stone off at 30 per step in the given direction, or toward the camera
            // (negative z) by default.
            case AnimTasks.DELETESTONE:
              switch(adata.AnimType)
              {
                case AnimDirections.LEFT:
                  GTile.ddx = -30;
                  break;
                case AnimDirections.RIGHT:
                  GTile.ddx = 30;
                  break;
                case AnimDirections.UP:
                  GTile.ddy = 30;
                  break;
                case AnimDirections.DOWN:
                  GTile.ddy = -30;
                  break;
                default:
                  GTile.ddz = -30;
                  break;
              }
              break;
            // Replaces the stone mesh with a score ball cloned from MasterSphere. The ball is
            // placed at the cell (Tile.X, Tile.Y) by the same formula as SpawnTile, at z = 100,
            // spinning and moving toward the camera at 15 per step.
            case AnimTasks.BLINKSTONE:
              if (GTile != null)
              {
                GTile.DeleteMesh(this.mainDevice);
                GTile = null;
              }
              GTile = new PJMesh();
              GTile.ddz = -15;
              GTile.ddya = 0.2f;
              GTile.x = (sizex * Tile.X) - (LevelData.GameState.LayoutX * sizex / 2 - 18);
              GTile.y = (sizey * (LevelData.GameState.LayoutY / 2)) - ((sizey * Tile.Y) + 27);
              GTile.z = 100;
              GTile.Create(this.mainDevice, PJMeshTypes.ScoreBall, 2, null, adata.AnimStoneNr, MasterSphere);
              break;
            default:
              adata.inUse = AnimStates.ENDED;
              break;
          }
          // A start that succeeded moves to INANIM at once, so the switch below already runs in
          // this frame.
          if (adata.inUse != AnimStates.ENDED)
            adata.inUse = AnimStates.INANIM;
        }

        // in animation
        switch(adata.inUse)
        {
          case AnimStates.INANIM:
            switch(adata.AnimTask)
            {
              case AnimTasks.NEWSTONE:
                // For each axis, a clause holds when the next step reaches or crosses zero; an
                // axis whose change is 0 counts as there. When any axis gets there, the mesh is
                // reset and the animation ends.
                if (!((GTile.ddz<=0 && GTile.dz+GTile.ddz<=0) ||
                    (GTile.ddz>=0 && GTile.dz+GTile.ddz>=0) ||
                    (GTile.ddy<=0 && GTile.dy+GTile.ddy<=0) ||
                    (GTile.ddy>=0 && GTile.dy+GTile.ddy>=0) ||
                    (GTile.ddx<=0 && GTile.dx+GTile.ddx<=0) ||
                    (GTile.ddx>=0 && GTile.dx+GTile.ddx>=0)))
                  break;
                GTile.Reset();
                adata.inUse = AnimStates.ENDED;
                break;
              case AnimTasks.SELECTSTONE:
                // Bobs between dz = -50 and 50 by flipping the direction at each bound. It stops
                // bobbing once the stone is deselected.
                if (!Tile.isSelected)
                {
                  adata.inUse = AnimStates.ENDING;
                  break;
                }
                if ((GTile.dz>50 && GTile.ddz>0) || (GTile.dz<-50 && GTile.ddz<0))
                  GTile.ddz*=-1;
                break;
              case AnimTasks.MARKSTONE:
                if (!Tile.isMarked)
                {
                  adata.inUse = AnimStates.ENDING;
                  break;
                }
                break;
              case AnimTasks.FLASHSTONE:
                // Moves until dz drops below -300 (or no longer moves), then reverses. At -30 per
                // step that takes 11 steps (dz = -330).
                if (GTile.ddz!=0 && GTile.dz>=-300)
                  break;
                GTile.ddz*=-1;
                adata.inUse = AnimStates.ENDING;
                break;
              case AnimTasks.BLINKSTONE:
                if (GTile==null)
                {
                  adata.inUse = AnimStates.ENDED;
                  break;
                }
                // Like FLASHSTONE, but turns at -250: 17 steps of -15 reach -255.
                if (GTile.ddz!=0 && GTile.dz>=-250)
                  break;
                GTile.ddz*=-1;
                adata.inUse = AnimStates.ENDING;
                break;
              case AnimTasks.DELETESTONE:
                // Switches to ENDING once any offset passes ±1000, about 34 steps at 30 per step.
                // It ends on the following frame.
                if (GTile.dx>1000 || GTile.dx<-1000 || GTile.dy>1000 || GTile.dy<-1000 ||
                  GTile.dz>1000 || GTile.dz<-1000)
                    adata.inUse = AnimStates.ENDING;
                break;
              default:
                adata.inUse = AnimStates.ENDED;
                break;
            }
            break;
          case AnimStates.ENDING:
            switch(adata.AnimTask)
            {
              case AnimTasks.NEWSTONE:
                break;
              case AnimTasks.DELETESTONE:
                adata.inUse = AnimStates.ENDED;
                break;
              case AnimTasks.MARKSTONE:
                // The spin continues until the angle on its axis passes a full turn (2π), then
                // snaps to 0 so the stone rests unrotated. With no spin at all it ends at once.
                if ((GTile.ddxa==0 && GTile.ddya==0) ||
                  (GTile.ddxa>0 && GTile.dxa>2*Math.PI) || (GTile.ddxa<0 && GTile.dxa<-2*Math.PI))
                {
                  GTile.dxa=0;
                  GTile.ddxa=0;
                  adata.inUse = AnimStates.ENDED;
                }
                if ((GTile.ddya>0 && GTile.dya>2*Math.PI) || (GTile.ddya<0 && GTile.dya<-2*Math.PI))
                {
                  GTile.dya=0;
                  GTile.ddya=0;
                  adata.inUse = AnimStates.ENDED;
                }
                break;
              case AnimTasks.SELECTSTONE:
                // Keeps bobbing until dz would cross zero while heading toward it, then zeroes dz
                // and ends.
                if ((GTile.dz>50 && GTile.ddz>0) || (GTile.dz<-50 && GTile.ddz<0))
                  GTile.ddz*=-1;

                if ((GTile.ddz>0 && GTile.dz<0 && GTile.dz+GTile.ddz>=0) ||
                    (GTile.ddz<0 && GTile.dz>0 && GTile.dz+GTile.ddz<=0))
                {
                  GTile.ddz=0;
                  GTile.dz=0;
                  adata.inUse = AnimStates.ENDED;
                }
                break;
              case AnimTasks.FLASHSTONE:
                if ((int)GTile.dz <= 0)
                  break;
                adata.inUse = AnimStates.ENDED;
                GTile.ddz=0;
                GTile.dz=0;
                break;
              case AnimTasks.BLINKSTONE:
                if (GTile==null)
                {
                    adata.inUse = AnimStates.ENDED;
                    break;
                }
                // Ends once the next step would pass 100, then zeroes both values.
                if (GTile.dz+GTile.ddz <= 100)
                  break;
                adata.inUse = AnimStates.ENDED;
                GTile.ddz=0;
                GTile.dz=0;
                break;
              default:
                adata.inUse = AnimStates.ENDED;
                break;
            }
            break;
        }
      }
      return true;
    }

    /// <summary>
    /// Picks one status line, or returns false when the score display is off. Solitaire always
    /// shows "Left". Other modes change the line every 4 seconds of SecondsAllowed over 7 lines: 30
    /// gives 7 % 7 = 0 ("Next Move" or FPS), and 37 gives 9 % 7 = 2 (Level).
    /// </summary>
    public bool PrintScore()
    {
      if (!this.LevelData.GameDefaults.ShowScore)
        return false;

      string Prompt = "";
      int helpMsg = 3;
      if (this.LevelData.GameState.CurrentMode != GameModis.PL_SOLIT)
        helpMsg = (this.LevelData.GameState.SecondsAllowed / 4) % 7;
      switch (helpMsg)
      {
        case 0:
          if (this.EngineDefaults.ShowFPS)
            this.ScoreLine = FPS;
          else
            this.ScoreLine = "Next Move";
          break;
        case 1:
          this.ScoreLine = string.Format(Prompt + "Score: {0}", this.LevelData.GameState.CurrentPlayer().ScoreRecord.Score);
          break;
        case 2:
          // CurrentLevel counts from 0, so 1 is added for display.
          this.ScoreLine = string.Format(Prompt + "Level: {0}", (this.LevelData.GameState.CurrentLevel + 1));
          break;
        case 3:
          this.ScoreLine = string.Format(Prompt + "Left: {0}", this.LevelData.GameState.StonesLeft);
          break;
        case 4:
          // The number of stones still to remove before reaching MinPiece.
          this.ScoreLine = string.Format(Prompt + "To Go: {0}", (this.LevelData.GameState.StonesLeft - this.LevelData.MinPiece));
          break;
        case 5:
          this.ScoreLine = string.Format(Prompt + "Helps: {0}", this.LevelData.GameState.CurrentPlayer().helps);
          break;
        case 6:
          this.ScoreLine = string.Format(Prompt + "Secs.: {0}", this.LevelData.GameState.SecondsAllowed);
          break;
      }
      return true;
    }
    public Control Owner
    {
      get { return this.mControlOwner; }
    }
  }
}
