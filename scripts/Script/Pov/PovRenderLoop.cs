/*
 * Streams panorama tiles of a displayed and a preloaded station into a 255-slice GPU texture
 * array. A background task repeatedly finds tiles not yet in any slot, reserves a slot, copies the
 * tile's pixels into a byte buffer and queues it. Update on the main thread drains that queue
 * within 3 ms per frame, copies each buffer into its slice, and rewrites two R8 textures that map
 * each tile's column and row to its slot. Both threads share the slot table under its own lock.
 * The current State is swapped by reference, and the background loop releases replaced states.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;
using Script.General.Managers;
using Script.Pov.IO;

using UnityEngine;

using VS.Util;

using Rectangle = System.Drawing.Rectangle;
using Graphics = UnityEngine.Graphics;

using static UnityEngine.Debug;

namespace Script.Pov
{
    public class PovRenderingLoop : MonoBehaviour
    {
        /// <summary>
        /// Edge length in pixels of one tile and of each array slice; tile rectangles and the
        /// 512x512x3 byte buffers in GetTileData are derived from it.
        /// </summary>
        public const int TILE_SIZE = 512;
        public const int TILES_PER_TUMB = 2;

        /// <summary>
        /// Filled by the background loop in PrepareUploadTexture and drained on the main thread in
        /// CopyAvailableTextureData, so tile pixels cross threads only through this queue.
        /// </summary>
        private readonly ConcurrentQueue<StampOperationData> m_stampQueue = new ConcurrentQueue<StampOperationData>();
        private readonly List<CamData> m_registeredCameras = new List<CamData>();

        /// <summary>
        /// Slot table with one entry per texture array slice; entry i describes which station,
        /// resolution, column and row slice i holds. Every read and write of it in this class
        /// happens under lock on this array.
        /// </summary>
        private readonly IndexInfo[] m_indicesReserved = new IndexInfo[s_maxIdx];

        /// <summary>
        /// Single reusable staging texture: each queued tile is loaded into it and then copied into
        /// its slice, so its size and RGB24 format must match the array.
        /// </summary>
        private Texture2D m_stampT;
        
        /// <summary>
        /// Slot count and also the "no slot" value written into the index textures; being static,
        /// it is set before the instance initializer of m_indicesReserved reads it.
        /// </summary>
        private static byte s_maxIdx = byte.MaxValue;

        /// <summary>
        /// Stations last requested by callers; MainDisplayed and PreloadingDisplayed compare them
        /// with m_displayedState so the loop ignores a state that no longer matches.
        /// </summary>
        private ProjectStation displayed;
        private ProjectStation preloading;

        private Texture2DArray m_textureArray;

        /// <summary>
        /// States replaced by ReplaceState wait here until the background loop calls Clear on them
        /// against the current state.
        /// </summary>
        private ConcurrentQueue<State> m_statesToUnload = new ConcurrentQueue<State>();

        /// <summary>
        /// Swapped as a whole by ReplaceState and not modified afterwards in this class, so each
        /// thread gets a consistent pair of stations by copying the reference once.
        /// </summary>
        [CanBeNull] private State m_displayedState;

        private readonly object m_stateLock = new object();
        public PanoramicPovImages Img => m_displayedState?.mainStation?.Images;

        public Texture2DArray TextureArray => m_textureArray;

        /// <summary>
        /// R8 texture with one texel per low-res tile holding that tile's slice in TextureArray, or
        /// 255 while the tile is not loaded.
        /// </summary>
        public Texture2D ZTextureIndices { get; private set; }

        /// <summary>
        /// Same mapping as ZTextureIndices, for the high-res tile grid.
        /// </summary>
        public Texture2D TextureIndices { get; private set; }

        private const PixelFormat PxFormatImage = PixelFormat.Format24bppRgb;
        

        /// <summary>
        /// Keeps the current preload and makes station the main one; if station was the preload,
        /// Promote drops the preload. The field is set after the state, so MainDisplayed briefly
        /// returns null in between.
        /// </summary>
        public void DisplayPov([NotNull] ProjectStation station)
        {
            ReplaceState(station, preloading);
            displayed = station;
        }

        /// <summary>
        /// With no argument, clears whatever is displayed; with a station, acts only if it is the
        /// displayed one. Destroying both index textures makes Update build new ones for the next
        /// station.
        /// </summary>
        public void UnDisplayPov(ProjectStation station = null)
        {
            if (station != null && !IsDisplayed(station))
            {
                return;
            }
            ReplaceState(null, preloading);
            ClearDisplayed();
        }

        /// <summary>
        /// Incrementing m_runLoop makes any running UploadLoop exit at its next check, and the new
        /// task captures the new value, so only the newest loop keeps running. Awake and Start both
        /// call this, the second call replacing the first loop.
        /// </summary>
        private void RestartLoadLoop()
        {
            KillLoadLoop();
            int num = m_runLoop;
            Task.Run(() => { UploadLoop(num); });
        }

        /// <summary>
        /// Each camera is stored once and returns false on a duplicate; its view direction decides
        /// which high-res tiles get loaded and which slots may be evicted.
        /// </summary>
        public bool Register(Camera c)
        {
            if(m_registeredCameras.Any(data => data.Is(c)))
                return false;
            m_registeredCameras.Add(new CamData(c));
            return true;
        }

        public bool UnRegister(Camera c)
        {
            return m_registeredCameras.RemoveAll(data => data.Is(c)) > 0;
        }

        public void PreloadImageData(ProjectStation station)
        {
            ReplaceState(displayed, station);
            preloading = station;
        }
        /// <summary>
        /// An identical request is ignored, so nothing is queued for unloading. Otherwise the
        /// previous state goes to m_statesToUnload, where the loop clears only stations the new
        /// state no longer uses.
        /// </summary>
        private void ReplaceState(ProjectStation toDisplay, ProjectStation toPreload)
        {
            State prevState = m_displayedState;
            if (m_displayedState == null)
            {
                m_displayedState = new State(toDisplay, toPreload);
            }
            else
            {
                if (m_displayedState.IsExactly(toDisplay, toPreload)) return;
                m_displayedState = m_displayedState.Promote(toDisplay, toPreload);
            }

            if (prevState != null)
            {
                m_statesToUnload.Enqueue(prevState);
            }
        }

        public void Awake()
        {
            // 255 slices, one per slot, point filtered and clamped, created in linear color space.
            m_textureArray = new Texture2DArray(TILE_SIZE,
                TILE_SIZE,
                byte.MaxValue,
                TextureFormat.RGB24,
                false,
                true) {filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp};

            m_stampT = new Texture2D(TILE_SIZE, TILE_SIZE, TextureFormat.RGB24, false, false);

            RestartLoadLoop();
        }

        public void OnApplicationQuit()
        {
            KillLoadLoop();
        }

        public void Start()
        {
            RestartLoadLoop();
        }

        public void Stop()
        {
            KillLoadLoop();
        }

        private void KillLoadLoop()
        {
            // The running loop compares this counter with the value it captured and exits once
            // they differ.
            m_runLoop++;
            Log("[POV] killing upload loop ");
        }
        

        /// <summary>
        /// Runs on a pool thread until m_runLoop changes. Each pass snapshots the state, releases
        /// queued old states, then works through main low-res, main high-res and preload low-res in
        /// that order. A source whose image is not loaded yet is skipped and asked again on the
        /// next pass. Exceptions are logged and the loop continues.
        /// </summary>
        private void UploadLoop(int num)
        {
            while (m_runLoop == num)
            {
                try
                {
                    PanoramicPovImages mainDisplayed;
                    PanoramicPovImages preloadingDisplayed;
                    
                    State state = m_displayedState;
                    mainDisplayed = MainDisplayed(state);
                    preloadingDisplayed = PreloadingDisplayed(state);

                    while (m_statesToUnload.TryDequeue(out State dequeuedState))
                    {
                        // Clear runs against the snapshot, so a station still used by the current
                        // state keeps its images.
                        dequeuedState?.Clear(state);
                    }

                    foreach ((PanoramicPovImages data, bool highRes) in new[]
                    {
                        (mainDisplayed, false),
                        (mainDisplayed, true),
                        (preloadingDisplayed, false)
                    })
                    {
                        if (!DataReadyOrLoadImage(data, highRes)) continue;

                        // False means the state changed mid-load; breaking lets the next pass
                        // start from the new state.
                        if (!LoadAllTextures(data, highRes, state)) break;
                    }

                    
                }
                catch (Exception _e)
                {
                    LogError(_e);
                }
            }

            Log("[POV] exiting upload loop ");
        }

        /// <summary>
        /// Queues tiles one at a time until LoadNextTexture finds none left, flagging a repaint
        /// after each. Returns false as soon as m_displayedState is no longer the state this pass
        /// started with.
        /// </summary>
        private bool LoadAllTextures([NotNull] PanoramicPovImages data, bool highRes, State state)
        {
            // For each row, for each 512x512 block: Check if is loaded and load
            while (true)
            {
                if (state != m_displayedState) return false;

                bool success = LoadNextTexture(data, highRes);
                if (!success) return true;

                m_repaintNeeded = 1;
            }
        }

        /// <summary>
        /// Returns null when there is no state or its main station differs from the displayed
        /// field.
        /// </summary>
        private PanoramicPovImages MainDisplayed(State displayedState)
        {
            ProjectStation state = displayedState?.mainStation;

            return state == displayed
                ? state?.Images
                : null;
        }

        private PanoramicPovImages PreloadingDisplayed(State displayedState)
        {
            ProjectStation state = displayedState?.preloadingStation;

            return state == preloading
                ? state?.Images
                : null;
        }

        private bool DataReadyOrLoadImage([CanBeNull] PanoramicPovImages data, bool highRes)
        {
            return data != null && data.LoadImage(highRes);
        }

        /// <summary>
        /// Main-thread frame step: refresh camera directions in the main station's image space,
        /// replace index textures when the tile grid size changes, upload queued tiles within the
        /// time budget, and repaint if either thread asked for it.
        /// </summary>
        public void Update()
        {
            State state = m_displayedState;

            if (state?.mainStation == null) return;

            foreach (CamData data in m_registeredCameras)
            {
                data.Update(state.mainStation);
            }

            // The value is milliseconds; tiles still queued when it runs out wait for the next
            // frame.
            const float secondsInMs = 3;
            DateTime endTicks = DateTime.Now + TimeSpan.FromMilliseconds(secondsInMs);

            if (state.UpdateTextureIndices(true, TextureIndices, out Texture2D newTexture, TILE_SIZE))
            {
                TextureIndices = newTexture;
                m_hrInvalid = true;
            }

            if (state.UpdateTextureIndices(false, ZTextureIndices, out newTexture, TILE_SIZE))
            {
                ZTextureIndices = newTexture;
                m_lrInvalid = true;
            }

            CopyAvailableTextureData(endTicks, state);

            // Reads and clears the flag atomically, since the background loop also sets it.
            if (Interlocked.CompareExchange(ref m_repaintNeeded, 0, 1) == 1)
            {
                NeedsRepaint();
            }
        }

        /// <summary>
        /// Dequeues tiles until the deadline, copies each into its slice, then rewrites any index
        /// texture whose main-station tiles changed or that was marked invalid. The shared flags
        /// are read and cleared at the start.
        /// </summary>
        private void CopyAvailableTextureData(DateTime endTicks, State state)
        {
            int textureUploadCount = 0;
            bool hrInvalid = m_hrInvalid, lrInvalid = m_lrInvalid;
            m_hrInvalid = m_lrInvalid = false;

            while (endTicks > DateTime.Now && m_stampQueue.TryDequeue(out var opData))
            {
                lock (m_indicesReserved)
                {
                    // lastUse no longer equals the id this tile was queued with, so the slot was
                    // reassigned meanwhile; the stale pixels are dropped without upload.
                    if (m_indicesReserved[opData.index].lastUse != opData.id) continue;

                    // Clearing loading lets CopyIndices publish the slot; until then the index
                    // texture shows 255 for this tile.
                    m_indicesReserved[opData.index].loading = false;
                }

                Texture2D temp = m_stampT;
                temp.LoadRawTextureData(opData.data);
                // Uploads without mipmaps and keeps the staging texture readable for the next
                // tile.
                temp.Apply(false, false);

                Graphics.CopyTexture(temp, 0, 0, m_textureArray, opData.index, 0);

                // Only main-station tiles change what the index textures show.
                if (state.mainStation == opData.station)
                {
                    if (opData.isHighRes)
                        hrInvalid = true;
                    else
                        lrInvalid = true;
                }

                ++textureUploadCount;
            }

            lock (m_indicesReserved)
            {
                if (lrInvalid)
                    if (ZTextureIndices)
                        CopyIndices(false, ZTextureIndices, m_indicesReserved, state.mainStation);
                if (hrInvalid)
                    if (TextureIndices)
                        CopyIndices(true, TextureIndices, m_indicesReserved, state.mainStation);
            }

            if (textureUploadCount > 0)
            {
                m_repaintNeeded = 1;
            }
        }

        /// <summary>
        /// Rewrites the whole index texture: every texel starts at 255, then each slot holding a
        /// finished tile of this station and resolution writes its slot number at its row and
        /// column. Example: slot 7 holding row 1, col 3 of a 16x8 grid sets byte 1*16+3 = 19 to 7.
        /// </summary>
        private static void CopyIndices(bool bHighRes,
            Texture2D textureIndices,
            IndexInfo[] indicesReserved,
            ProjectNode station)
        {
            int tiLenHeight = textureIndices.height;
            int tiLenWidth = textureIndices.width;
            byte[] tiData = new byte[tiLenHeight * tiLenWidth];

            for (int col = 0; col < tiLenWidth; ++col)
            {
                for (int row = 0; row < tiLenHeight; ++row)
                {
                    tiData[row * tiLenWidth + col] = byte.MaxValue;
                }
            }

            for (byte i = 0; i < s_maxIdx; ++i)
            {
                IndexInfo info = indicesReserved[i];
                bool stationMatches = info.Station != null && station == info.Station;
                bool matchesResolution = info.highRes == bHighRes;

                if (stationMatches && matchesResolution && !info.loading)
                {
                    tiData[info.row * tiLenWidth + info.col] = i;
                }
            }

            textureIndices.LoadRawTextureData(tiData);
            textureIndices.Apply();
        }

        public Texture Stamp => m_stampT;

        public bool Displayable => m_displayedState != null;

        private void ClearDisplayed()
        {
            GameObjectUtil.Destroy(ZTextureIndices);
            ZTextureIndices = null;

            GameObjectUtil.Destroy(TextureIndices);
            TextureIndices = null;

            displayed = null;
        }

        /// <summary>
        /// Uses IndexInfo equality, which ignores lastUse and loading, so a tile counts as present
        /// whether finished or still queued.
        /// </summary>
        private bool TextureUploadedOrUploading(IndexInfo indexInfo)
        {
            lock (m_indicesReserved)
            {
                foreach (IndexInfo info in m_indicesReserved)
                {
                    if (info == indexInfo)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans a 2:1 grid (cols = 2 * rows) column by column and queues the first tile that has
        /// no slot and can get one. All tiles tried in one call share one lastUse tick. Returns
        /// false when nothing was queued, which ends LoadAllTextures.
        /// </summary>
        private bool LoadNextTexture([CanBeNull] PanoramicPovImages data, bool bHighRes)
        {
            if (data == null || !data.HasData(bHighRes)) return false;

            ProjectStation station = data.Station;
            int rows = data.Rows(bHighRes);
            int cols = 2 * rows;

            // IndexInfo is a struct, so the reservation stored in the slot table is a copy holding
            // the col and row current at that moment.
            IndexInfo indexInfo = new IndexInfo {Station = station, col = 0, row = 0, highRes = bHighRes, loading = true, lastUse = DateTime.Now.Ticks};

            for (indexInfo.col = 0; indexInfo.col < cols; ++indexInfo.col)
            for (indexInfo.row = 0; indexInfo.row < rows; ++indexInfo.row)
            {
                if (TextureUploadedOrUploading(indexInfo))
                    continue;

                if (PrepareUploadTexture(data, indexInfo))
                {
                    return true;
                }
            }

            return false
                ;
        }

        /// <summary>
        /// Reserves a slot, extracts the pixels and queues them with the slot and the reservation's
        /// lastUse as id. A tile that gets no slot is skipped now and tried again on a later pass.
        /// </summary>
        private bool PrepareUploadTexture([NotNull] PanoramicPovImages images, IndexInfo indexInfo)
        {
            State state = m_displayedState;
            if (state == null)
            {
                return false;
            }
            if (!ReserveNextIndex(state, indexInfo, out byte index))
            {
                return false;
            }
            
            byte[] data = GetTileData(indexInfo, images);
            if (data == null)
            {
                return false;
            }
            ProjectStation station = images.Station;
            StampOperationData thisStampData = new StampOperationData
            {
                data = data,
                
                isHighRes = indexInfo.highRes,
                station = station,

                id = indexInfo.lastUse,
                index = index
            };

            m_stampQueue.Enqueue(thisStampData);
            return true;
        }

        /// <summary>
        /// Returns TILE_SIZE*TILE_SIZE*3 bytes of 24-bit pixels. High-res tiles of UHD stations
        /// come from LoadTile with their own image and rectangle; otherwise the tile is cut from
        /// the whole bitmap, e.g. col 3, row 1 gives the rectangle at x 1536, y 512. Returns null
        /// when there is no bitmap or LockBits fails.
        /// </summary>
        private static byte[] GetTileData(IndexInfo indexInfo, [NotNull] PanoramicPovImages images)
        {
            ProjectStation station = indexInfo.Station;
            Bitmap bitmap;
            Rectangle bitmapRectangle;
            int col = indexInfo.col;
            int row = indexInfo.row;

            if (station.IsUHD && indexInfo.highRes)
            {
                (Image image, Rectangle rect) = images.LoadTile(col, row);
                bitmap = new Bitmap(image);
                bitmapRectangle = rect;
            }
            else
            {
                bitmap = indexInfo.highRes ? images.HighRes : images.LowRes;
                bitmapRectangle = new Rectangle(col * TILE_SIZE,
                    row * TILE_SIZE,
                    TILE_SIZE,TILE_SIZE);
            }

            if (bitmap == null) return null;
            
            BitmapData data = new BitmapData();
            byte[] rgbValues = new byte[TILE_SIZE * TILE_SIZE * 3];
            // Pinned so LockBits with UserInputBuffer writes straight into rgbValues through
            // Scan0; freed in finally.
            GCHandle h = GCHandle.Alloc(rgbValues, GCHandleType.Pinned);

            data.Scan0 = Marshal.UnsafeAddrOfPinnedArrayElement(rgbValues, 0);
            data.Height = TILE_SIZE;
            data.Width = TILE_SIZE;
            data.PixelFormat = PxFormatImage;
            // 512 pixels of 3 bytes each, with no row padding.
            data.Stride = TILE_SIZE * 3;

            ImageLockMode readOnly = ImageLockMode.WriteOnly | ImageLockMode.ReadOnly | ImageLockMode.UserInputBuffer;

            try
            {
                bitmap.LockBits(bitmapRectangle, readOnly, PxFormatImage, data);

                // With a caller buffer, LockBits has already copied the rectangle into rgbValues;
                // unlocking only releases the bitmap.
                bitmap.UnlockBits(data);

                return rgbValues;
            }
            catch (Exception _e)
            {
                LogError($"problem loading {bitmapRectangle} {bitmap.Width} {bitmap.Height} {indexInfo.highRes}");
                LogError(_e);
                return null;
            }
            finally
            {
                h.Free();
                // Only the per-tile bitmap made for UHD high-res belongs to this method; the
                // shared HighRes and LowRes bitmaps stay alive.
                if (station.IsUHD && indexInfo.highRes)
                    bitmap.Dispose();
            }
        }

        /// <summary>
        /// Takes the first slot that is empty or holds a station outside state; failing that, the
        /// high-res slot with the oldest lastUse that no camera sees. Low-res slots are never
        /// evicted, and high-res tiles outside every camera's view get no slot. With no cameras
        /// registered, All over an empty list is true, so no high-res tile is reserved.
        /// </summary>
        private bool ReserveNextIndex([NotNull] State state, IndexInfo info, out byte index)
        {
            index = s_maxIdx;
            if (info.highRes)
            {
                bool noCameraSees = m_registeredCameras.All(data => !data.IsInFov(info));
                if (noCameraSees) return false;
            }

            byte oldestWithoutData = s_maxIdx;
            byte anyIndex = s_maxIdx;
            // Starting from the new tile's own tick means only slots last used strictly earlier
            // can be taken.
            long oldestTick = info.lastUse;

            lock (m_indicesReserved)
            {
                for (byte thisIndex = 0; thisIndex < s_maxIdx; ++thisIndex)
                {
                    IndexInfo indexInfoI = m_indicesReserved[thisIndex];
                    ProjectStation projectStationI = indexInfoI.Station;

                    // A free or stale slot is taken at once without scanning further.
                    if (projectStationI == null || !state.HasStation(projectStationI))
                    {
                        oldestWithoutData = thisIndex;
                        break;
                    }

                    if (!indexInfoI.highRes) continue;

                    bool noCamInFov = m_registeredCameras.All(data => !data.IsInFov(indexInfoI));
                    if (!noCamInFov) continue;

                    long tickI = indexInfoI.lastUse;

                    if (oldestTick <= tickI) continue;

                    oldestTick = tickI;
                    anyIndex = thisIndex;
                }

                if (oldestWithoutData != s_maxIdx)
                {
                    index = oldestWithoutData;
                }
                else if (anyIndex != s_maxIdx)
                {
                    index = anyIndex;
                }
                else
                {
                    return false;
                }

                m_indicesReserved[index] = info;
            }

            // The assignment yields true, and marks the index texture for this resolution as
            // stale.
            if (info.highRes)
                return m_hrInvalid = true;
            return m_lrInvalid = true;
        }

        /// <summary>
        /// Creates the station's image object on first query, then reports whether its low-res data
        /// is present.
        /// </summary>
        public bool IsDataReady([NotNull] ProjectStation projectStation)
        {
            if (projectStation.Images == null)
            {
                projectStation.CreateImages();
            }

            return projectStation.Images != null && projectStation.Images.HasData(false);
        }

        private bool IsDisplayed([NotNull] ProjectStation station)
        {
            return displayed == station;
        }

        private bool IsPreloading([NotNull] ProjectStation station)
        {
            return preloading == station;
        }

        private bool m_hrInvalid;
        private bool m_lrInvalid;

        private int m_repaintNeeded;
        internal Action EditorRepaint;
        private int m_runLoop;
        private byte[] m_indicesBuffer;

        private void NeedsRepaint()
        {
            EditorRepaint?.Invoke();
        }
    }

    /// <summary>
    /// Holds a camera's last view direction and half field of view, written by
    /// PovRenderingLoop.Update and read by IsInFov on the loading thread.
    /// </summary>
    class CamData
    {
        [NotNull]
        private readonly Camera cam;

        private Vector3 Pos;
        private Vector3 Dir;

        private float Fov;
        private float Aspect;
        
        
        internal CamData(Camera c)
        {
            cam = c;
            Dir = Pos = default;
            Fov = Aspect = default;
        }

        internal void Update(ProjectStation station)
        {
            Transform transform = cam.transform;
            // Half the vertical field of view, compared in IsInFov with the angle from the view
            // axis.
            Fov = cam.fieldOfView * 0.5f;
            Aspect = cam.aspect;
            
            Pos = transform.position;
            // Turns the forward vector -90 degrees about Y, then maps it into the station's image
            // space with the inverse ImageMatrix, the space in which IsInFov places tiles.
            Dir = QT_TURN * transform.forward.normalized;
            

            if (station != null)
            {
                Dir = station.ImageMatrix.inverse.MultiplyVector(Dir);
            }
        }

        internal bool Is(Camera c)
        {
            return c == cam;
        }

        private static readonly Quaternion QT_TURN = Quaternion.Euler(0f, -90f, 0f);

        /// <summary>
        /// Low-res tiles always count as visible. A high-res tile's column and row fractions become
        /// yaw 0 to 360 and pitch -90 to 90; e.g. col 4 of 16, row 2 of 8 give yaw 90, pitch -45.
        /// The fractions use the tile's first column and row, not its centre.
        /// </summary>
        internal bool IsInFov(IndexInfo index)
        {
            if (!index.highRes) return true;
            PanoramicPovImages images = index.Station.Images;
            float hor = index.col / (float)images.Cols(true);
            float ver = index.row / (float)images.Rows(true);
            Vector3 indexForward = Quaternion.Euler((ver - 0.5f) * 180f, hor * 360f, 0f) * Vector3.forward.normalized;

            float angle = Vector3.Angle(Dir, indexForward);
            if (Math.Abs(angle) < Fov) return true;
            return false;
        }
    }

    /// <summary>
    /// One slot's contents. Equality covers station, resolution, column and row only; lastUse
    /// serves as the id of a queued upload and as the eviction age, and loading hides the slot from
    /// the index textures until its pixels arrive.
    /// </summary>
    struct IndexInfo
    {
        [NotNull]
        internal ProjectStation Station;

        internal long lastUse;
        internal bool highRes;
        internal bool loading;

        internal int col;
        internal int row;

        bool Equals(IndexInfo other)
        {
            return Station == other.Station && highRes == other.highRes && col == other.col && row == other.row;
        }

        public override int GetHashCode() => HashCode.Combine(Station, highRes, col, row);

        public static bool operator ==(IndexInfo left, IndexInfo right) => left.Equals(right);

        public static bool operator !=(IndexInfo left, IndexInfo right) => !left.Equals(right);
    }

    /// <summary>
    /// Pair of main and preloading stations that PovRenderingLoop replaces rather than modifies.
    /// </summary>
    internal class State
    {
        [CanBeNull] internal ProjectStation mainStation;
        [CanBeNull] internal ProjectStation preloadingStation;

        public State([CanBeNull] ProjectStation main, [CanBeNull] ProjectStation preload)
        {
            mainStation = main;
            preloadingStation = preload;
        }

        /// <summary>
        /// Ignores this and builds a fresh state; a station requested as both display and preload
        /// is kept only as main.
        /// </summary>
        public State Promote(ProjectStation toDisplay, ProjectStation toPreload)
        {
            if (toDisplay == toPreload) return new State(toDisplay, null);
            return new State(toDisplay, toPreload);
        }

        public bool HasStation([NotNull] ProjectStation station)
            => station == mainStation || station == preloadingStation;

        /// <summary>
        /// Reports whether a new index texture of the right size was made. Rows come from the UHD
        /// high-res tile grid or from image height / tileSize, e.g. 4096 pixels give 8 rows and 16
        /// columns. current is reused when its height already equals rows; null and false come back
        /// while the size is unknown.
        /// </summary>
        internal bool UpdateTextureIndices(bool isHighRes, Texture2D current, out Texture2D texture, int tileSize)
        {
            int cols, rows;
            if (mainStation == null)
            {
                texture = null;
                return false;
            }

            if (isHighRes && mainStation.IsUHD)
            {
                rows = mainStation.Images.Rows(true);
                cols = rows * 2;
            }
            else
            {
                if (mainStation.Images.GetImgHeight(out int imgHeight, isHighRes))
                {
                    rows = imgHeight / tileSize;
                    cols = rows * 2;
                }
                else
                {
                    texture = null;
                    return false;
                }
            }

            if (current != null && current.height == rows)
            {
                texture = current;
                return false;
            }

            texture = new Texture2D(cols, rows, TextureFormat.R8, false, true)
                {filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp};
            return true;
        }

        /// <summary>
        /// Releases this old state's images unless the station is still main or preload in
        /// stateToCompareTo, so stations shared across the switch keep their data.
        /// </summary>
        public void Clear([NotNull] State stateToCompareTo)
        {
            if (stateToCompareTo.preloadingStation != mainStation
                && stateToCompareTo.mainStation != mainStation)
            {
                ClearMain();
            }

            if (stateToCompareTo.preloadingStation != preloadingStation
                && stateToCompareTo.mainStation != preloadingStation)
            {
                ClearPreloading();
            }
        }

        public void ClearMain()
        {
            mainStation?.Images?.Clear(true, true);
        }

        public void ClearPreloading()
        {
            preloadingStation?.Images?.Clear(true, true);
        }

        public bool IsExactly(ProjectStation toDisplay, ProjectStation toPreload)
        {
            return mainStation == toDisplay && preloadingStation == toPreload;
        }
    }
}
