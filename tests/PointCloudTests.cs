/*
 * Tests point-cloud loading, decoding and display, and the level-of-detail setup of models.
 * `OctreeFolder` writes small octree index files in memory and saves them to disk.
 * `PointCloudTests` reads those files directly, or builds the main scene and runs its
 * `PointCloudManager` on them. Each manager test steps the manager and the engine loop with
 * `RunUntil`, then checks which nodes are displayed and what their meshes hold. Every scene test
 * calls `EngineLoop.Reset` before `MainScene.Build`. Each `StartManager` points
 * `Application.streamingAssetsPath` at a new temporary folder, so no saved settings leak between
 * tests; `Dispose` restores the path, and each manager test ends with `Quit` in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Script;
using Script.DayCycle;
using Script.General;
using Script.IHM;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using Script.PointCloudDisplay;
using UnityEngine;
using ViSuSerializing;
using Xunit;
using BlockType = RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType;
using AttType = RvRangedPointRecordAttribute.AttributeType;
using AttStyle = RvRangedPointRecordAttribute.AttributeStyle;

namespace Tests
{
    /// <summary>
    /// A small V1 octree folder (0_nodeList.mso), written byte by byte (big endian) as
    /// RvSpatialIndexingGroupInfoV1 and RvOctreeVisitor read it: a root of 3 points with one child
    /// (octant 0) of 2 points, each point 3 bytes of packed coordinates and 3 bytes of RGB.
    /// </summary>
    public static class OctreeFolder
    {
        /// <summary>
        /// Each point is 6 bytes: three packed coordinate bytes, then R, G, B. The root's 3 points
        /// therefore take 18 bytes of node data, which is the child's data offset checked in
        /// `V1IndexGivesEachNodeItsBoxPointsAndDataOffset`.
        /// </summary>
        public static readonly byte[][] RootPoints = { Point(0, 0, 0, 255, 0, 0), Point(255, 255, 255, 0, 255, 0), Point(128, 64, 32, 0, 0, 255) };
        /// <summary>
        /// Two points, 12 bytes. In the file they follow the root's 18 bytes, as the index lists
        /// the child after the root.
        /// </summary>
        public static readonly byte[][] ChildPoints = { Point(10, 20, 30, 1, 2, 3), Point(200, 100, 50, 4, 5, 6) };

        private static byte[] Point(byte x, byte y, byte z, byte r, byte g, byte b) => new[] { x, y, z, r, g, b };

        /// <summary>The root (3 points) with one child in octant 0 (2 points), its box raised by up (the file's z).</summary>
        public static string Write(string folder, int truncateBy = 0, float up = 0) =>
            Write(folder, new[] { ((byte)1, RootPoints), ((byte)0, ChildPoints) }, truncateBy, up);

        /// <summary>The 10 points of each of 8 children, each tagged by its colour: its child, its rank, full blue.</summary>
        public static readonly byte[][][] EightChildrenPoints = Enumerable.Range(0, 8).Select(child => Enumerable.Range(0, 10)
            .Select(i => Point((byte)(i * 25), (byte)(i * 20), (byte)(i * 10), (byte)(child * 30), (byte)(i * 25), 255)).ToArray()).ToArray();

        /// <summary>A root of 2 points and its 8 children of 10 points each.</summary>
        public static string WriteEightChildren(string folder) =>
            Write(folder, EightChildrenPoints.Select(points => ((byte)0, points)).Prepend(((byte)0xFF, new[] { RootPoints[0], RootPoints[1] })).ToList(), 0);

        /// <summary>The nodes in the order the index lists them (depth first): children mask, points.</summary>
        public static string Write(string folder, IList<(byte mask, byte[][] points)> nodes, int truncateBy,
            params (AttType type, AttStyle style, int bytes)[] attributes) => Write(folder, nodes, truncateBy, 0, attributes);

        /// <summary>
        /// Builds the block list, then frames it. The file starts with a fixed int and the block
        /// count; each block follows as a short type, an int length and its bytes. The `up` value
        /// shifts only the box's z, both corners alike, so the box stays 4 units tall.
        /// </summary>
        private static string Write(string folder, IList<(byte mask, byte[][] points)> nodes, int truncateBy, float up,
            params (AttType type, AttStyle style, int bytes)[] attributes)
        {
            // With no attributes given, records use 3 bytes of coordinates and 3 of RGB, so each
            // record is 6 bytes, as `recordByteSize` reports.
            if (attributes.Length == 0)
                attributes = new[] { (AttType.COORDS, AttStyle.XYZ_CENTERED_MOTOR_FLEX, 3), (AttType.COLOR_RGB, AttStyle.GENERIC, 3) };
            Directory.CreateDirectory(folder);
            // The box is written as min (0, 0, up) and max (4, 4, 4 + up) in file axes. The engine
            // reads it as (-x, z, y): with up = 2 this gives min (-4, 2, 0) and max (0, 6, 4).
            var blocks = new List<(BlockType, byte[])>
            {
                (BlockType.CHECKSUM_BEGIN, new byte[0]),
                (BlockType.FILE_IND_COUNT, Bytes(w => { w.Write((short)0); w.Write((short)1); })),
                (BlockType.BB_32F_XYZ, Bytes(w => { w.Write(0f); w.Write(0f); w.Write(up); w.Write(4f); w.Write(4f); w.Write(4f + up); })),
                (BlockType.GRID_SIZE, Bytes(w => w.Write(128))),
                (BlockType.MAX_GRANULARITY, Bytes(w => w.Write(1f))),
                (BlockType.COORD_PRECISION, Bytes(w => w.Write(0.001f))),
                (BlockType.RANGED_META, Bytes(w =>
                {
                    // A fixed short precedes the attribute count, which is written as an int. Each
                    // attribute is then written by `Attribute` in the given order.
                    w.Write((short)5);
                    w.Write(attributes.Length);
                    foreach (var (type, style, bytes) in attributes) Attribute(w, type, style, bytes, type.ToString());
                })),
                (BlockType.ALLNODE_DATA, Bytes(w => { foreach (var node in nodes) foreach (var p in node.points) w.Write(p); })),
                (BlockType.ALLNODE_INDEX, Bytes(w => { foreach (var node in nodes) { w.Write(node.mask); w.Write(node.points.Length * node.points[0].Length); } })),
                (BlockType.CHECKSUM_END, Bytes(w => w.Write(0))),
            };
            // The final byte layout comes from the same `Bytes` helper: the header int, the block
            // count, then each block's type, length and data. The writer produces big-endian
            // output.
            byte[] file = Bytes(w =>
            {
                w.Write(0x4D534F01);
                w.Write(blocks.Count);
                foreach (var (type, data) in blocks)
                {
                    w.Write((short)type);
                    w.Write(data.Length);
                    w.Write(data);
                }
            });
            string path = Path.Combine(folder, "0_nodeList.mso");
            // `truncateBy` drops that many bytes from the end. For the default two-node cloud, 40
            // bytes removes `CHECKSUM_END` (2 + 4 + 4 = 10 bytes) and `ALLNODE_INDEX` (6 + 2 × 5 =
            // 16). It also cuts the last 14 of the 30 data bytes.
            File.WriteAllBytes(path, file[..(file.Length - truncateBy)]);
            return folder;
        }

        /// <summary>
        /// Writes one attribute entry: type and style as shorts, then the record byte count as an
        /// int. Two fixed ints and a fixed byte follow, then the name length as one byte. The name
        /// is written as one short per char with a closing zero short. Names must therefore fit in
        /// 255 chars.
        /// </summary>
        private static void Attribute(RvBinaryWriterToJava w, AttType type, AttStyle style, int bytes, string name)
        {
            w.Write((short)type);
            w.Write((short)style);
            w.Write(bytes);
            w.Write(0);
            w.Write(5);
            w.Write((byte)127);
            w.Write((byte)name.Length);
            foreach (char c in name) w.Write((short)c);
            w.Write((short)0);
        }

        /// <summary>The clash layer of the 2-node cloud: the same points, each with its clash distance.</summary>
        public static string WriteClashes(string folder, float[] rootDistances, float[] childDistances)
        {
            // Keeps the first 3 coordinate bytes of each point and appends its 4-byte float
            // distance, making 7-byte records. This matches the two attributes passed below. Each
            // distances array must be at least as long as its points array.
            byte[][] WithDistance(byte[][] points, float[] distances)
            {
                var result = new byte[points.Length][];
                for (int i = 0; i < points.Length; i++)
                {
                    int d = i;
                    result[i] = Bytes(w => { w.Write(points[d][..3]); w.Write(distances[d]); });
                }
                return result;
            }
            return Write(folder, new[] { ((byte)1, WithDistance(RootPoints, rootDistances)), ((byte)0, WithDistance(ChildPoints, childDistances)) }, 0,
                (AttType.COORDS, AttStyle.XYZ_CENTERED_MOTOR_FLEX, 3), (AttType.FLAG_DIST, AttStyle.FLOATING, 4));
        }

        /// <summary>
        /// Runs the write action on a fresh writer over a memory stream. It disposes the writer
        /// before copying the stream's bytes out.
        /// </summary>
        private static byte[] Bytes(Action<RvBinaryWriterToJava> write)
        {
            var stream = new MemoryStream();
            var writer = new RvBinaryWriterToJava(stream);
            write(writer);
            writer.Dispose();
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Point clouds behind the licence gate: the main scene (whose licence manager refuses, so the
    /// heavy pass never starts by itself), then GlobalManager's point-cloud manager run and
    /// initialised on an octree folder as GlobalInitialization does, seen by the scene's virtual
    /// camera.
    /// </summary>
    public class PointCloudTests : IDisposable
    {
        /// <summary>
        /// Read when the test class is constructed, before any test changes the path.
        /// `StartManager` and the LOD test reassign it.
        /// </summary>
        private readonly string m_streamingAssets = Application.streamingAssetsPath;

        public void Dispose() => Application.streamingAssetsPath = m_streamingAssets;

        /// <summary>
        /// A new, unique path on each call; it is not created here. `Write` creates it, and a bare
        /// `Folder()` serves as a missing folder in `TruncatedOrMissingOctreeIsReported`.
        /// </summary>
        private static string Folder() => Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The lookup runs on the target's runtime type with `NonPublic | Instance`. It does not
        /// see private fields declared in a base class.
        /// </summary>
        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        private static object Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        [Fact]
        public void TheEnvironmentMiniaturisedGoesToTheMiniatureHolderAndComesBackToWhereItStood()
        {
            EngineLoop.Reset();
            GlobalManager global = MainScene.Build();
            EngineLoop.RunFrame();
            Transform data = GameObject.Find("Data").transform;
            Transform holder = GameObject.Find("Miniature point cloud").transform;
            // The holder is placed and shrunk so the test can check that the data takes both its
            // position and its 0.01 scale.
            holder.position = new Vector3(1, 1, 2);
            holder.localScale = Vector3.one * 0.01f;

            global.MiniaturizeEnvironment(); // as the scene's button does
            Assert.Same(holder, data.parent);
            Assert.Equal(holder.position, data.position);
            // A lossy scale of 0.01 under a 0.01 holder means `Data` keeps a local scale of 1.
            Assert.Equal(0.01f, data.lossyScale.x, 5);

            global.ReturnEnvironmentToStandard();
            // Returning unparents `Data` and puts it back at the origin with unit scale, where the
            // freshly built scene has it.
            Assert.Null(data.parent);
            Assert.Equal((Vector3.zero, Vector3.one), (data.position, data.lossyScale));
        }

        /// <summary>
        /// Shared start for the manager tests. The new streaming-assets folder holds no saved
        /// parameters, so `LoadParams` returns null until something is saved. The caller owns the
        /// running manager and must call `Quit` on it, which the tests do in finally.
        /// </summary>
        private static PointCloudManager StartManager(out Camera camera)
        {
            EngineLoop.Reset();
            Application.streamingAssetsPath = Folder();
            GlobalManager global = MainScene.Build();
            camera = global.GetCamera(GlobalManager.CameraType.VirtualCamera);
            // A non-stereo camera renders a single view, so it does not depend on a headset.
            camera.stereoTargetEye = StereoTargetEyeMask.None;
            PointCloudManager manager = global.PointcloudManager;
            // The tests place the camera themselves, so the manager does not set it up. The tests
            // that need it call `InitializeCamera` after `Initialize`.
            manager.IsCameraHasToBeInitialized = false;
            manager.Run();
            return manager;
        }

        /// <summary>
        /// `FindObjectsOfType` without the include-inactive flag returns only active objects. Node
        /// behaviours on inactive objects are therefore not counted even when their state is
        /// `DISPLAYED`.
        /// </summary>
        private static VSOctreeNodeBehaviour[] Displayed() =>
            UnityEngine.Object.FindObjectsOfType<VSOctreeNodeBehaviour>().Where(b => b.State == State.DISPLAYED).ToArray();

        /// <summary>
        /// Gives the manager and its threads up to 400 rounds to reach the condition. Each round
        /// calls `Update`, runs one frame and sleeps 5 ms so worker threads get time. The result is
        /// read once more at the end, so a condition met on the last round still counts.
        /// </summary>
        private static bool RunUntil(PointCloudManager manager, Func<bool> done)
        {
            for (int i = 0; i < 400 && !done(); i++)
            {
                // As the engine does with an Update that throws (the end-of-load notification
                // needs the overlay prefabs, absent here): logged, and the next frame goes on.
                try { manager.Update(); }
                catch (Exception e) { Debug.LogException(e); }
                EngineLoop.RunFrame();
                System.Threading.Thread.Sleep(5);
            }
            return done();
        }

        [Fact]
        public void InitializeLoadsTheCloudAndDisplaysAllItsPoints()
        {
            var manager = StartManager(out _);
            try
            {
                // `Write` returns the folder it filled, and `Initialize` reads the octree from
                // there.
                manager.Initialize(OctreeFolder.Write(Folder()));
                Assert.True(manager.Initialized);
                VSOctreeNode root = manager.MainOctreeContext.GetOctree().GetRoot();
                // The file's box (0,0,0)–(4,4,4) in engine axes (-x, z, y) is min (-4, 0, 0) and
                // max (0, 4, 4).
                Assert.Equal(new Vector3(-4, 0, 0), root.GetBoundingBox().min());
                Assert.Equal(new Vector3(0, 4, 4), root.GetBoundingBox().max());
                // The total counts the root's 3 points and the child's 2.
                Assert.Equal(5, root.getNbEigenAndDescendantPoints());

                Assert.True(RunUntil(manager, () => Displayed().Length > 0), "no node displayed");
                // Exactly one node is displayed, and its mesh holds all five colours. Each colour
                // byte is divided by 255, so 255 gives 1 and the child's 1, 2, 3 give 1/255,
                // 2/255, 3/255.
                var shown = Displayed().Single();
                Assert.True(shown.gameObject.activeInHierarchy);
                var rgb = new HashSet<(float, float, float)>(shown.GetComponent<MeshFilter>().sharedMesh.colors.Select(c => (c.r, c.g, c.b)));
                Assert.Equal(new HashSet<(float, float, float)> { (1, 0, 0), (0, 1, 0), (0, 0, 1), (1 / 255f, 2 / 255f, 3 / 255f), (4 / 255f, 5 / 255f, 6 / 255f) }, rgb);
            }
            finally
            {
                manager.Quit();
            }
        }

        [Fact]
        public void V1IndexGivesEachNodeItsBoxPointsAndDataOffset()
        {
            VSOctree octree = VSOctree.buildOctreeFromFolder(new RvOctreeVisitor(OctreeFolder.Write(Folder())));

            VSOctreeNode root = octree.GetRoot();
            Assert.Equal(3, root.GetNbEigenPoints());
            VSOctreeNode child = root.GetChild(0);
            Assert.Equal(2, child.GetNbEigenPoints());
            // The child's data starts 18 bytes after the root's, one 6-byte record for each of the
            // root's 3 points.
            Assert.Equal(18, child.getDataIndex() - root.getDataIndex());
            // Octant 0 halves each axis from the low corner: file (0,0,0)–(2,2,2) is engine min
            // (-2, 0, 0) and max (0, 2, 2).
            Assert.Equal(new Vector3(-2, 0, 0), child.GetBoundingBox().min());
            Assert.Equal(new Vector3(0, 2, 2), child.GetBoundingBox().max());
            Assert.False(root.IsLeaf());
            Assert.True(child.IsLeaf());

            // Raised by 2 in the file, both corners of the box are in the engine's axes (-x, z, y).
            root = VSOctree.buildOctreeFromFolder(new RvOctreeVisitor(OctreeFolder.Write(Folder(), up: 2))).GetRoot();
            Assert.Equal(new Vector3(-4, 2, 0), root.GetBoundingBox().min());
            Assert.Equal(new Vector3(0, 6, 4), root.GetBoundingBox().max());
        }

        [Fact]
        public void LegacyIndexFileBuildsTheOctreeFromItsNodeLines()
        {
            string folder = Folder();
            Directory.CreateDirectory(folder);
            // The first two lines are the box's min and max, and "4,5" is read as 4.5. Node lines
            // are named by their octant path from the root "0", so "03" is the root's child 3.
            File.WriteAllLines(Path.Combine(folder, "_index.oct"), new[]
            {
                "0 0 0", "4,5 4 4", "1", "5", "128", "-", "-", "0", "1", "1", ".pc",
                "0 0 48", "03 48 32",
            });

            VSOctreeNode root = VSOctree.buildOctreeFromFolder(new RvOctreeVisitor(folder)).GetRoot();

            Assert.Equal(new Vector3(4.5f, 4, 4), root.GetBoundingBox().max());
            Assert.Equal(5, root.getNbEigenAndDescendantPoints());
            VSOctreeNode child = root.GetChild(3);
            Assert.Equal(2, child.GetNbEigenPoints());
            // The child's data index is the 48 on its node line.
            Assert.Equal(48, child.getDataIndex());
            Assert.Equal(VSOctree.getBoundingBoxOctree_Old(3, root.GetBoundingBox()).min(), child.GetBoundingBox().min());
        }

        [Fact]
        public void LegacyIndexFileOfMethodFlagZeroSplitsEveryNodeAlikeAndRebuildsAParentItDoesNotList()
        {
            string folder = Folder();
            Directory.CreateDirectory(folder);
            // This header matches the previous test except its tenth line, which is "0" here. The
            // node "041" is listed while its parent "04" is not.
            File.WriteAllLines(Path.Combine(folder, "_index.oct"), new[]
            {
                "0 0 0", "4 4 4", "2", "6", "128", "-", "-", "0", "1", "0", ".pc",
                "0 0 48", "03 48 32", "041 80 16",
            });

            VSOctreeNode root = VSOctree.buildOctreeFromFolder(new RvOctreeVisitor(folder)).GetRoot();

            Assert.Equal(6, root.getNbEigenAndDescendantPoints());
            RvBox box = VSOctree.getBoundingBoxOctree_Old(3, root.GetBoundingBox());
            // Child 3 gets the same box the old-style split gives for octant 3 of the root's box.
            Assert.Equal((box.min(), box.max()), (root.GetChild(3).GetBoundingBox().min(), root.GetChild(3).GetBoundingBox().max()));
            // "04" has no line of its own: it is rebuilt to hold "041".
            box = VSOctree.getBoundingBoxOctree_Old(1, VSOctree.getBoundingBoxOctree_Old(4, root.GetBoundingBox()));
            VSOctreeNode leaf = root.GetChild(4).GetChild(1);
            Assert.Equal(1, leaf.GetNbEigenPoints());
            Assert.Equal((box.min(), box.max()), (leaf.GetBoundingBox().min(), leaf.GetBoundingBox().max()));
        }

        [Fact]
        public void TruncatedOrMissingOctreeIsReported()
        {
            // Any exception type is accepted for the truncated file. A folder that was never
            // created must raise `ArgumentException`.
            Assert.ThrowsAny<Exception>(() => VSOctree.buildOctreeFromFolder(new RvOctreeVisitor(OctreeFolder.Write(Folder(), truncateBy: 40))));
            Assert.Throws<ArgumentException>(() => VSOctree.buildOctreeFromFolder(new RvOctreeVisitor(Folder())));
        }

        [Fact]
        public void NodeBytesDecodeToCentredPositionsAndColours()
        {
            VSOctreeNode root = VSOctree.buildOctreeFromFolder(new RvOctreeVisitor(OctreeFolder.Write(Folder()))).GetRoot();
            // The default two-attribute layout gives 6-byte records.
            var format = (RvSpatialIndexingPointFormats.OCTREE_V1)root.getFormat();
            Assert.Equal(6, format.recordByteSize());

            // The reader is fed the root's three records back to back, 18 bytes. Each `read` call
            // fills the same mutable record with the next point.
            var read = format.CompileReader(RvUtil.WrapToJavaBinaryReader(OctreeFolder.RootPoints.SelectMany(p => p).ToArray()), root);
            IRvMutableSpatialIndexingRecord record = SimpleMutableSpatialIndexingRecord.createDefault();
            var coords = new List<Vector3>();
            var colors = new List<Color>();
            for (int i = 0; i < 3; i++)
            {
                Assert.True(read(record));
                coords.Add(record.getCoords());
                RvUtil.getColorUnity(record, out var c);
                colors.Add(c);
            }

            // 8 bits an axis, at the middle of their step, centred, in the engine's axes (-x, z, y)
            float low = 0.5f / 256 - 0.5f, high = 255.5f / 256 - 0.5f;
            Assert.Equal(new Vector3(-low, low, low), coords[0]);
            Assert.Equal(new Vector3(-high, high, high), coords[1]);
            Assert.Equal(new Vector3(-(128.5f / 256 - 0.5f), 32.5f / 256 - 0.5f, 64.5f / 256 - 0.5f), coords[2]);
            Assert.Equal((1f, 0f, 0f), (colors[0].r, colors[0].g, colors[0].b));
            Assert.Equal((0f, 0f, 1f), (colors[2].r, colors[2].g, colors[2].b));
        }

        [Fact]
        public void RangedMetaGivesEachDepthItsOwnRecordLayout()
        {
            var ranged = new RvPointRecordMeta(-1);
            // Each attribute applies to a range of depths: 6-byte coordinates for depths 0–2 and
            // 3-byte coordinates for 3–9.
            Assert.True(ranged.addAttribute(new RvRangedPointRecordAttribute(AttType.COORDS, 6, AttStyle.XYZ_CENTERED_MOTOR_FLEX, new RvUtil.IntRange(0, 2))));
            Assert.True(ranged.addAttribute(new RvRangedPointRecordAttribute(AttType.COORDS, 3, AttStyle.XYZ_CENTERED_MOTOR_FLEX, new RvUtil.IntRange(3, 9))));
            // A third coordinate attribute over depths 2–3 overlaps both earlier ranges and is
            // refused.
            Assert.False(ranged.addAttribute(new RvRangedPointRecordAttribute(AttType.COORDS, 4, AttStyle.XYZ_CENTERED_MOTOR_FLEX, new RvUtil.IntRange(2, 3))));
            Assert.True(ranged.addAttribute(new RvRangedPointRecordAttribute(AttType.COLOR_RGB, 3, AttStyle.GENERIC, new RvUtil.IntRange(0, 9))));

            // At depth 1 a record is 6 + 3 = 9 bytes; at depth 5 it is 3 + 3 = 6.
            Assert.Equal(9, new RvPointRecordMeta(1, ranged).getRecordByteSize());
            Assert.Equal(6, new RvPointRecordMeta(5, ranged).getRecordByteSize());
        }

        [Fact]
        public void SavedParametersAreReadBackOnTheNextStart()
        {
            var manager = StartManager(out _);
            try
            {
                Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "UserSettings"));
                // The folder from `StartManager` is new, so no file exists yet and loading gives
                // null. Saving needs the `UserSettings` folder, created just above.
                Assert.Null(PointCloudManager.LoadParams());
                manager.SaveParams();
                Assert.Equal(manager.Params, PointCloudManager.LoadParams().Value);
            }
            finally
            {
                manager.Quit(); // its scoring thread ends with it
            }
        }

        [Fact]
        public void CameraPicksTheNodesWithinTheBudgetAndReleasedOnesWaitInGrace()
        {
            var manager = StartManager(out var camera);
            try
            {
                // the parameters the start reads: 30 points at most, the children scored
                var parameters = new PointCloudManager.Parameters(budget: 30, minNodeSize: 0, staticLevels: 1, threshold: 0, workers: 1);
                Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "UserSettings"));
                // Written before `Initialize`, which reads these parameters, as the assertion on
                // `Params` checks.
                File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "UserSettings", "point-cloud.json"), JsonUtility.ToJson(parameters));
                AppState.SetApplicationMode(AppState.PossibleStates.POINT_CLOUD_MODE);
                manager.Initialize(OctreeFolder.WriteEightChildren(Folder())); // the cloud puts the virtual camera at its centre
                // The camera stands in the corner child of the engine box (-4,0,0)–(0,4,4),
                // looking toward the centre.
                camera.transform.position = new Vector3(-3.5f, 0.5f, 0.5f);
                camera.transform.LookAt(new Vector3(-2, 2, 2));
                manager.InitializeCamera(GlobalManager.CameraType.VirtualCamera);
                Assert.Equal(parameters, manager.Params);

                // the top-level mesh (root) and the 3 best children of 10 points
                Assert.True(RunUntil(manager, () => Displayed().Length == 4), "displayed " + Displayed().Length);
                Vector3 start = camera.transform.position;
                // The child that contains the camera's start position; the test follows this
                // object through grace and back.
                var atStart = Displayed().Single(b => !b.IsRoot && b.NodeContext.GetNode().GetBoundingBox().Contains(start));

                // to the opposite corner, looking out of the cloud: the first node falls behind
                camera.transform.position = new Vector3(-0.5f, 3.5f, 3.5f);
                camera.transform.LookAt(new Vector3(1, 5, 5));
                Assert.True(RunUntil(manager, () => Displayed().Any(b => !b.IsRoot && b.NodeContext.GetNode().GetBoundingBox().Contains(camera.transform.position))), "the node at the camera is not displayed");
                // Once no longer displayed, the start node must be counted among the nodes waiting
                // in grace, not dropped at once.
                Assert.True(RunUntil(manager, () => atStart.State != State.DISPLAYED && manager.NodesInGracePeriod > 0), "not released to grace: " + atStart.State);

                camera.transform.position = start;
                camera.transform.LookAt(new Vector3(-2, 2, 2));
                // Coming back must display the same behaviour object again, so it returns from
                // grace and is not rebuilt.
                Assert.True(RunUntil(manager, () => atStart.State == State.DISPLAYED), "not back from grace: " + atStart.State);
            }
            finally
            {
                manager.Quit();
            }
        }

        /// <summary>The 8-children cloud as the project's point cloud, initialised as GlobalInitialization
        /// does with the saved parameters (30 points at most, the children scored, one worker).</summary>
        private static void InitializeProjectCloud(PointCloudManager manager)
        {
            string project = Folder();
            // The octree goes where the project reader looks for the point cloud, beside an empty
            // `project.conf`. `Initialize()` without a folder then takes it from the project.
            OctreeFolder.WriteEightChildren(Path.Combine(project, "DATA", "Nuage de points"));
            File.WriteAllText(Path.Combine(project, "DATA", "project.conf"), "");
            GlobalManager.Instance.ProjectReader = new Script.General.Project.ProjectReader(new DirectoryInfo(project));
            var parameters = new PointCloudManager.Parameters(budget: 30, minNodeSize: 0, staticLevels: 1, threshold: 0, workers: 1);
            Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "UserSettings"));
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "UserSettings", "point-cloud.json"), JsonUtility.ToJson(parameters));
            AppState.SetApplicationMode(AppState.PossibleStates.POINT_CLOUD_MODE);
            manager.Initialize();
            manager.InitializeCamera(GlobalManager.CameraType.VirtualCamera);
        }

        /// <summary>The project's cloud, seen from its corner until the root and its 3 best children are shown.</summary>
        private static void ShowProjectCloudFromItsCorner(PointCloudManager manager, Camera camera)
        {
            // The same corner and view as
            // `CameraPicksTheNodesWithinTheBudgetAndReleasedOnesWaitInGrace`: root plus 3 children
            // makes 4 displayed nodes.
            InitializeProjectCloud(manager);
            camera.transform.position = new Vector3(-3.5f, 0.5f, 0.5f);
            camera.transform.LookAt(new Vector3(-2, 2, 2));
            Assert.True(RunUntil(manager, () => Displayed().Length == 4), "displayed " + Displayed().Length);
        }

        [Fact]
        public void ReloadWithTheSameParametersEndsTheWorkerWaitingOnItsListAndDisplaysTheCloudAgain()
        {
            var manager = StartManager(out var camera);
            try
            {
                ShowProjectCloudFromItsCorner(manager, camera);
                // The test locks this same list object, which holds the worker at its check.
                var workers = (List<System.Threading.Thread>)Field(manager, "m_workers");
                var worker = workers.Single();

                // The worker held where it checks that it is still listed (a while, not a passing wait)
                // while the configuration menu reloads the point cloud, which interrupts it there.
                lock (workers)
                {
                    // The worker must be seen waiting five times, 10 ms apart. This shows it is
                    // held by the lock rather than passing through a short wait.
                    for (int held = 0; held < 5; held++)
                    {
                        Assert.True(System.Threading.SpinWait.SpinUntil(() => worker.ThreadState.HasFlag(System.Threading.ThreadState.WaitSleepJoin), 5000), "not held");
                        System.Threading.Thread.Sleep(10);
                    }
                    GlobalManager.Instance.ReloadPointCloud();
                }
                // The reload runs inside the lock. After release, the worker must end within 5
                // seconds.
                Assert.True(worker.Join(TimeSpan.FromSeconds(5)), "the interrupted worker still runs");
                Camera eyes = VSPlayer.Instance.GetCurrentCamera(); // the reload's camera, looking as the first did
                eyes.stereoTargetEye = StereoTargetEyeMask.None;
                // The reload brings its own camera. It is given the old camera's pose so the same
                // 4 nodes are chosen.
                eyes.transform.SetPositionAndRotation(camera.transform.position, camera.transform.rotation);
                var context = manager.MainOctreeContext;
                // Only nodes of the new octree context count, so the old cloud's leftovers do not
                // satisfy the wait.
                Assert.True(RunUntil(manager, () => Displayed().Count(b => b.NodeContext.GetOctreeContext() == context) == 4),
                    "displayed after the reload " + Displayed().Count(b => b.NodeContext.GetOctreeContext() == context));
            }
            finally
            {
                manager.Quit();
            }
        }

        [Fact]
        public void ANewStaticDepthFromTheConfigurationRebuildsTheCloudInPlaceOfTheOldOne()
        {
            var manager = StartManager(out var camera);
            try
            {
                ShowProjectCloudFromItsCorner(manager, camera);

                GlobalManager.Instance.ConfigManager.RamDepth = 2; // the configuration menu's static depth: the top level is built again
                // The configuration's depth is passed to the manager's parameters at once.
                Assert.Equal(2, manager.Params.staticLevels);
                Transform holder = manager.MainOctreeContext.ScoringContext.Holder.Main;
                Assert.True(RunUntil(manager, () => Displayed().Any(b => b.transform.IsChildOf(holder))), "the new top level is not displayed");
                // One `Octree_Main` transform remains, so the old top level has been removed and
                // not kept beside the new one.
                Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Octree_Main"));
                Assert.All(Displayed(), b => Assert.True(b.transform.IsChildOf(holder)));
            }
            finally
            {
                manager.Quit();
            }
        }

        [Fact]
        public void ReloadWhileTheCloudIsScoredLetsTheScoringThreadEnd()
        {
            var manager = StartManager(out var camera);
            System.Threading.Thread thread = null;
            try
            {
                InitializeProjectCloud(manager);
                // From this far point no node is displayed, so the scoring pass runs without
                // loading anything.
                camera.transform.position = new Vector3(100, 100, 100); // far, looking away: every node is rejected
                camera.transform.LookAt(new Vector3(200, 200, 200));
                thread = (System.Threading.Thread)Field(manager, "m_scoringThread");
                PointCloudScoring scoring = manager.MainOctreeContext.ScoringContext.Scoring;
                Assert.True(RunUntil(manager, () => scoring.Ready), "not built");
                // then a cut around the first of the 8 scored children: the others are left out before they are scored
                var cut = new RvSphere(manager.MainOctreeContext.GetOctree().GetRoot().GetChild(0).GetBoundingBox().center(), 0.5f);
                manager.MainOctreeContext.SetRegion(cut);
                // Scoring has taken up the cut once its last region is this very sphere; the
                // objects are compared as references.
                Assert.True(RunUntil(manager, () => Field(scoring, "m_lastRegion") == cut), "not cut");

                // The first child is now the only node whose display a pass looks up: the pass is held
                // there, its 8 nodes counted, while the configuration menu reloads the point cloud.
                lock (Field(scoring, "displayedNodes"))
                {
                    // The held pass is both scoring and blocked on the locked list. The reload is
                    // then started while it is stuck there.
                    Assert.True(System.Threading.SpinWait.SpinUntil(() => (bool)Field(scoring, "m_scoring")
                        && thread.ThreadState.HasFlag(System.Threading.ThreadState.WaitSleepJoin), 5000), "not held in a pass");
                    GlobalManager.Instance.ReloadPointCloud();
                }
            }
            finally
            {
                manager.Quit();
            }
            // Joined after `Quit` and after the lock is released: the scoring thread must end
            // within 5 seconds.
            Assert.True(thread.Join(TimeSpan.FromSeconds(5)), "the scoring thread still runs");
        }

        [Fact]
        public void ClashLayerPaintsTheClashingPointsRed()
        {
            var manager = StartManager(out _);
            var clashes = new ClashManager(GlobalManager.Instance);
            try
            {
                // Paused while the cloud and its clash layer load, so the first display already
                // carries the clash colours.
                manager.Pause(true);
                manager.Initialize(OctreeFolder.Write(Folder()));
                // Distances per point: root 1, 0, 0.5; child 0, 2. Point 0 is red in any case.
                clashes.Initialize(OctreeFolder.WriteClashes(Folder(), new[] { 1f, 0f, 0.5f }, new[] { 0f, 2f }));
                manager.Pause(false);

                Assert.True(RunUntil(manager, () => Displayed().Length > 0), "no node displayed");
                var colors = Displayed().Single().GetComponent<MeshFilter>().sharedMesh.colors;
                // Index 1 is the root's second point at distance 0: it keeps its own green.
                Assert.Equal((0f, 1f, 0f), (colors[1].r, colors[1].g, colors[1].b));
                // The root's third point, blue, at distance 0.5 is blended about half toward red.
                Assert.True(colors[2].r > 0.45f && colors[2].b > 0.45f, "half way to red: " + colors[2]);
                // The last vertex is the child's second point, at distance 2: fully red.
                Assert.Equal((1f, 0f, 0f), (colors[^1].r, colors[^1].g, colors[^1].b));
            }
            finally
            {
                // The clash manager is stopped before the point-cloud manager.
                clashes.Quit();
                manager.Quit();
            }
        }

        private static LodGroupUpdater Model(float side)
        {
            var model = new GameObject("model " + side);
            // Only the renderer's local bounds give the model its size, a cube of the given side.
            // `LodGroupUpdater` is added after them.
            model.AddComponent<MeshRenderer>().localBounds = new Bounds(Vector3.zero, Vector3.one * side);
            return model.AddComponent<LodGroupUpdater>();
        }

        [Fact]
        public void ModelsTakeTheLevelOfDetailOfTheirSizeFromTheChosenConfiguration()
        {
            EngineLoop.Reset();
            // Points to the test data's streaming assets, so `ModelLODConfig` reads the
            // configuration files there.
            Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "Data", "StreamingAssets");
            GlobalManager global = MainScene.Build();
            // the scene's lighting optimiser, automatic, at the medium level to begin with
            SetField(global, "m_lightingOptimizator", new GameObject("Lighting").AddComponent<WorldLightingOptimizator>());
            var small = Model(0.1f);
            var large = Model(3f);

            var config = new GameObject("LOD config").AddComponent<ModelLODConfig>();
            // Categories are set over later frames. Up to 100 frames run, stopping once the large
            // model has one.
            for (int i = 0; i < 100 && large.Category.Name == null; i++) EngineLoop.RunFrame();
            Assert.Equal(("Small", 0.02f), (small.Category.Name, small.Category.Threshold));
            Assert.Equal(("Large", 0.005f), (large.Category.Name, large.Category.Threshold));
            // The small model has an enabled `LODGroup` once its category is set.
            Assert.True(small.GetComponent<LODGroup>().enabled);

            config.UpdateLodConfig(WorldLightingOptimizator.LodOptimizationInput.High);
            // The High level lowers the large model's threshold from 0.005 to 0.0025. The loop
            // stops once that value is reached, within 100 frames.
            for (int i = 0; i < 100 && large.Category.Threshold != 0.0025f; i++) EngineLoop.RunFrame();
            Assert.Equal(0.0025f, large.Category.Threshold);
        }
    }
}
