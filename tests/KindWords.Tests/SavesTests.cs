using System.IO;
using KindWords;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KindWords.Tests
{
    public class SavesTests
    {
        [Fact]
        public void NewSaveIsWrittenAndReadBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "kw-saves-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            EngineHost.persistentDataPath = dir;

            var first = new Saves();
            first.Awake();
            Assert.Equal(Saves.LOAD_STATUSES.GOOD, first.loadStatus);
            Assert.True(File.Exists(Path.Combine(dir, "kindwords.json")));

            var second = new Saves();
            second.Awake();
            Assert.Equal(Saves.LOAD_STATUSES.GOOD, second.loadStatus);
            Assert.Equal(Saves.SaveStateMeta.READ_STATUSES.GOOD, second.primarySaveStateMeta.readStatus);
        }
    }
}
