/*
 * Reads a panoramic station from its plain-text locator file. Each test writes the text to
 * ST01.loc in its own temporary folder through ReadLocator, which builds the MSLocator from the
 * folder and file name; the constructor in this test also deletes the folder. The first test
 * checks the name, the UHD type, the extra metadata keys, the image paths built from directory,
 * prefix and suffixes, and the position and axes after conversion. The second checks that a
 * locator opened with a key is refused.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PanoramicTourTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "tour-" + Guid.NewGuid());

        public PanoramicTourTests() => Directory.CreateDirectory(m_folder);

        public void Dispose() => Directory.Delete(m_folder, true);

        private MSLocator ReadLocator(string text, string key = null)
        {
            File.WriteAllText(Path.Combine(m_folder, "ST01.loc"), text);
            // The third argument is passed as null; a non-null key makes the constructor throw, as
            // AnEncryptedLocatorIsRefused shows.
            return new MSLocator(m_folder, "ST01.loc", null, key);
        }

        [Fact]
        public void AStationIsReadFromItsPlainLocatorFile()
        {
            MSLocator locator = ReadLocator(
                "LOCATOR\n" +
                "NAME::ST01\n" +
                "IMAGE DIRECTORY::Images\n" +
                "IMAGE PREFIX::ST01\n" +
                "SUFFIX COLOR::_C\n" +
                "SUFFIX DEZOOM::_Z\n" +
                "SCANNER POSITION::1 2 3\n" +
                "SCANNER AXIS X::2 0 0\n" +
                "SCANNER AXIS Y::0 1 0\n" +
                "SCANNER AXIS Z::0 0 1\n" +
                "LOCATOR TYPE::uhd\n" +
                "ELRIVIO.NIVEAU::N2\n" +
                "END\n");

            Assert.Equal("ST01", locator.name);
            Assert.True(locator.IsUHD);
            Assert.Equal("N2", locator.metadata["ELRIVIO.NIVEAU"]);
            // The expected paths start from the locator file's own path with backslashes turned
            // into forward slashes, so the test holds on any platform.
            string root = string.Join('/', Path.Combine(m_folder, "ST01.loc").Split('\\'));
            // The colour image path is the image directory, then prefix plus the colour suffix,
            // then .jpg; the dezoomed one adds the dezoom suffix after the colour suffix.
            Assert.Equal(root + "/Images/ST01_C.jpg", locator.panoramics["color"]);
            Assert.Equal(root + "/Images/ST01_C_Z.jpg", locator.panoramics["color_z"]);
            // The file's Y and Z are swapped, and the axes are made unit length.
            Assert.Equal(new Vector3(1, 3, 2), locator.position);
            Assert.Equal(new Vector3(1, 3, 2), locator.pointTransformationMatrix.MultiplyPoint(Vector3.zero));
            // The file's X axis (2, 0, 0) has length 2, yet it maps right to exactly
            // Vector3.right, which shows the axes are scaled to unit length.
            Assert.Equal(Vector3.right, locator.pointTransformationMatrix.MultiplyVector(Vector3.right));
        }

        [Fact]
        public void AnEncryptedLocatorIsRefused()
        {
            // Giving any key makes the constructor throw NotSupportedException.
            Assert.Throws<NotSupportedException>(() => ReadLocator("NAME::ST01\nEND\n", key: "licence key"));
        }
    }
}
