using System;
using System.IO;
using BrinoRex.Projects;
using Xunit;

namespace Tests.BrinoRex
{
    [Collection("Uptk")]
    public class ProjectTests
    {
        private static string NewRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "brinorex-projects-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        [Fact]
        public void AProjectKeepsWhatWasCommittedAcrossReopening()
        {
            string path = Path.Combine(NewRoot(), "villa");
            Assert.True(Project.Create(path, false, true, false));
            Assert.False(Project.Create(path, false, true, false));   // it exists already

            Project.Instance.onNewConfigurationCreated("inst-pwd", 1700000000, 1690000000);
            Assert.True(Project.Instance.hasPendingChanges);
            Project.Instance.commit();
            Assert.False(Project.Instance.hasPendingChanges);
            // Not committed: lost when the project is opened again.
            Project.Instance.onKeysAcquired(1695000000);

            Assert.True(Project.Create(path, false, false, false));
            ProjectSettings s = Project.Instance.getProjectSettigs();
            Assert.Equal("villa", s.projectName);
            Assert.Equal(1690000000, s.systemId);
            Assert.Equal(1700000000, s.configTimestamp);
            Assert.Equal("inst-pwd", s.installerPassword);
            Assert.True(s.configAvailable);
            Assert.Equal(0, s.keysTimestamp);
        }

        [Fact]
        public void AnotherProjectOfTheSameSystemIsFound()
        {
            string root = NewRoot();
            Assert.True(Project.Create(Path.Combine(root, "first"), false, true, false));
            Project.Instance.onConfigurationImported("pwd", 1700000000, 1690000000, false);   // saved at once
            Assert.True(Project.Create(Path.Combine(root, "second"), false, true, false));

            Assert.Equal("first", Project.Instance.checkExistingProject(1690000000));
            Assert.Equal("", Project.Instance.checkExistingProject(1234));
        }

        [Fact]
        public void AFolderWithoutProjectIsNotOpened()
        {
            string path = Path.Combine(NewRoot(), "empty");
            Directory.CreateDirectory(path);
            Assert.False(Project.Create(path, false, false, false));
        }
    }
}
