/*
 * Checks that a project folder is read from its DATA/Site_Structure.xml: origin, floors and
 * station locators, skipping locators whose files are missing. Each test gets its own temp project
 * folder, created in the constructor and deleted in Dispose.
 */
using System;
using System.IO;
using Script.Pov.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ProjectStructureTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps every test's folder apart; Dispose removes it recursively.
        /// </summary>
        private readonly string m_project = Path.Combine(Path.GetTempPath(), "project-" + Guid.NewGuid());

        public ProjectStructureTests() => Directory.CreateDirectory(m_project);

        public void Dispose() => Directory.Delete(m_project, true);

        [Fact]
        public void AProjectIsReadFromItsSiteStructureWithItsFloorsAndStations()
        {
            Directory.CreateDirectory(Path.Combine(m_project, "DATA"));
            File.WriteAllText(Path.Combine(m_project, "DATA", "Site_Structure.xml"),
                "<SiteStructure><origin>10 20 3</origin><path>STRUCTURE</path>" +
                "<SiteNode><name>Level 1</name><path>N1</path><locator>ST01/ST01.loc</locator><locator>ST02/missing.loc</locator></SiteNode>" +
                "</SiteStructure>");
            string station = Path.Combine(m_project, "DATA", "STRUCTURE", "N1", "ST01");
            Directory.CreateDirectory(station);
            // Only ST01's locator file is written, so the second locator in the XML points at
            // nothing.
            File.WriteAllText(Path.Combine(station, "ST01.loc"), "NAME::Station 1\nEND\n");

            var root = new ProjectRoot(m_project, null, null, loadLocatorsOnStart: false);

            Assert.True(root.IsValid);
            // The origin text "10 20 3" comes back with its last two values swapped: (10, 3, 20).
            Assert.Equal(new Vector3(10, 3, 20), root.Origin);
            ProjectFloor floor = Assert.Single(root.GetAllPlanchers());
            Assert.Equal("Level 1", floor.Name);
            ProjectStation read = Assert.Single(root.GetAllLocators()); // the missing locator is left out
            Assert.Equal("Station 1", read.Name);
        }

        [Fact]
        public void AProjectWithoutSiteStructureIsNotValid()
        {
            // An empty project folder with no site structure file gives an invalid root.
            Assert.False(new ProjectRoot(m_project, null, null, loadLocatorsOnStart: false).IsValid);
        }
    }
}
