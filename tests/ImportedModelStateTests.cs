/*
 * Round-trips an imported model through its binary writer and the generic item reader. A part
 * state and a saved state, both keyed by the part's inner file id 7, are written with a version
 * string and the light format. They are read back with the same two and compared field by field.
 */
using System.Collections.Generic;
using System.IO;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using UnityEngine;
using ViSuSerializing;
using Xunit;
using VsItemState = Script._3DModelDisplay.VsImportItem.VsImportItem.VsItemState;
using SavedState = Script._3DModelDisplay.VsImportItem.VsImportItem.SavedState;

namespace Tests
{
    public class ImportedModelStateTests
    {
        [Fact]
        public void AnImportedModelKeepsItsPartsStatesAndSavedStatesThroughItsFile()
        {
            var moved = new VsItemState(true)
            {
                Reference = "2/7", // the part with inner file id 7, in group 2
                DeltaPosition = new Vector3(1, 2, 3),
                DeltaRotation = Quaternion.Euler(0, 90, 0),
                Visibility = 0,
                Collision = 1,
                Color = Color.red
            };
            var item = new VsImportItem { Name = "Pump", ModelPath = "pump.vsz", ItemDataType = VsImportItem.VSItemDataType.User };
            item.CreateNewUuid();
            // The part's state and its saved states use the same key, the inner file id 7.
            item.SetItemStateDictionary(new Dictionary<int, VsItemState> { [7] = moved });
            item.SetSaveItemDictionary(new Dictionary<int, List<SavedState>>
            {
                [7] = new List<SavedState> { new SavedState(null, "Open", new List<(int, VsItemState)> { (7, moved) }) }
            });
            var bytes = new MemoryStream();
            // The same version string and format are passed to the reader below.
            item.writeBinary(new RvBinaryWriterToJava(bytes), "v1.1", VSImportMSZ.FORMAT_LIGHT);

            // IsType checks that the reader returned an imported model and not another item type.
            var read = Assert.IsType<VsImportItem>(RvDEItemHelper.createItemInstanceBinary_rv3d(
                new BinaryReaderFromJava(bytes.ToArray()), "v1.1", VSImportMSZ.FORMAT_LIGHT));

            Assert.Equal("Pump", read.Name);
            // The UUID made before writing comes back unchanged.
            Assert.Equal(item.GetUuid(), read.GetUuid());
            Assert.Equal("pump.vsz", read.ModelPath);
            VsItemState state = read.GetItemStateDictionary()[7];
            Assert.Equal(moved.DeltaPosition, state.DeltaPosition);
            Assert.Equal(moved.DeltaRotation, state.DeltaRotation);
            // Visibility and collision are compared together as a pair.
            Assert.Equal((0, 1), (state.Visibility, state.Collision));
            Assert.Equal(Color.red, state.Color);
            SavedState saved = Assert.Single(read.GetSaveItemDictionary()[7]);
            Assert.Equal("Open", saved.Name);
            // The saved state's own copy of the part state keeps its position too.
            Assert.Equal(moved.DeltaPosition, Assert.Single(saved.States).Item2.DeltaPosition);
        }
    }
}
