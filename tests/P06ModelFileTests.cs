using System;
using System.IO;
using Script._3DModelDisplay;
using UnityEngine;
using ViSuSerializing;
using Xunit;

namespace Tests
{
    public class P06ModelFileTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "p06-models-" + Guid.NewGuid());

        public P06ModelFileTests() => Directory.CreateDirectory(m_folder);

        public void Dispose() => Directory.Delete(m_folder, true);

        [Fact]
        public void AModelTreeSavedAsAnMszReadsBackWithItsGroupsAndItems()
        {
            var site = new RvDEItemGroup { Name = "Site" };
            var measures = new RvDEItemGroup { Name = "Measures" };
            site.addChild(measures);
            var line = new RvLineItem { Name = "Gap" };
            line.AddVertex(new Vector3(1, 2, 3), null);
            line.AddVertex(new Vector3(4, 5, 6), new Vector3(4, 5, 0));
            measures.addChild(line);
            var file = new FileInfo(Path.Combine(m_folder, "site.msz"));

            Assert.True(new VSExportMSZ(site).SaveToFile(file));
            RvDEItemGroup read = new VSImportMSZ().LoadSynchronously(file);

            Assert.Equal("Site", read.Name);
            RvDEItemGroup readMeasures = Assert.Single(read.GetSubGroups());
            Assert.Equal("Measures", readMeasures.Name);
            var readLine = Assert.IsType<RvLineItem>(Assert.Single(readMeasures.GetItems()));
            Assert.Equal("Gap", readLine.Name);
            Assert.Equal(line.GetVertices(), readLine.GetVertices());
        }

        [Fact]
        public void AnItemIsReadBackAsTheClassItsIdNamesWithItsPlacementAndSize()
        {
            var box = new RvGenericBoxItem(1, 2, 3) { Name = "Box" };
            var placement = Matrix4x4.TRS(new Vector3(4, 5, 6), Quaternion.Euler(0, 30, 0), Vector3.one);
            box.setTransformationMatrix_DUM(placement);
            var bytes = new MemoryStream();
            box.writeBinary(new RvBinaryWriterToJava(bytes), "v1.1", VSImportMSZ.FORMAT_LIGHT);

            RvDEItem read = RvDEItemHelper.createItemInstanceBinary_rv3d(new BinaryReaderFromJava(bytes.ToArray()), "v1.1", VSImportMSZ.FORMAT_LIGHT);

            var readBox = Assert.IsType<RvGenericBoxItem>(read);
            Assert.Equal("Box", readBox.Name);
            for (int i = 0; i < 16; i++) Assert.Equal(placement[i], readBox.m_transformationMatrix[i], 4);
            Assert.True(Vector3.Distance(new Vector3(1, 2, 3), readBox.InnerScale) < 1e-4f);
        }

        [Fact]
        public void AFileOfAnUnknownFormatIsNotRead()
        {
            var file = new FileInfo(Path.Combine(m_folder, "site.txt"));
            File.WriteAllText(file.FullName, "not a model");
            Assert.Null(new VSImportMSZ().LoadSynchronously(file));
        }
    }
}
