/*
 * These tests cover small helpers. Subscriber gives out a stored callback by its id only as many
 * times as allowed. GetUpdateInfo cuts release notes at the last mark of this version. SingleLock
 * lets one holder at a time take a name. PluginQuitCheck reports whether its marker file is
 * present in a directory.
 */
using System;
using System.IO;
using QuataVik;
using Xunit;

namespace QuataVik.Tests
{
    public class SubscriberTests
    {
        [Fact]
        public void CallTimesLimitHowOftenACallbackIsHandedOut()
        {
            Subscriber subscriber = new Subscriber();
            Action callback = () => { };
            // Without a count a callback is handed out once; a count of 2 allows two pops, and -1
            // allows any number.
            int once = subscriber.InsertDelegater(callback);
            int twice = subscriber.InsertDelegater(callback, 2);
            int always = subscriber.InsertDelegater(callback, -1);

            Assert.NotEqual(once, twice);
            Assert.Same(callback, subscriber.PopDelegater(once));
            Assert.Null(subscriber.PopDelegater(once));
            Assert.NotNull(subscriber.PopDelegater(twice));
            Assert.NotNull(subscriber.PopDelegater(twice));
            Assert.Null(subscriber.PopDelegater(twice));
            for (int i = 0; i < 5; i++)
            {
                Assert.NotNull(subscriber.PopDelegater(always));
            }
            // RemoveDelegater ends even an unlimited entry.
            subscriber.RemoveDelegater(always);
            Assert.Null(subscriber.PopDelegater(always));
            // A null callback is not stored, and -1 comes back instead of an id.
            Assert.Equal(-1, subscriber.InsertDelegater(null));
        }
    }

    public class UpdateInfoTests
    {
        [Fact]
        public void NotesAreCutAtTheLastMarkOfThisVersion()
        {
            string mark = "[" + ThisAddIn.GetAddInVersion() + "]";
            // Only the last mark and what follows it are removed, so an earlier mark stays in the
            // text; text without any mark comes back unchanged.
            Assert.Equal("new notes\n" + mark + "old\n", PluginUtil.GetUpdateInfo("new notes\n" + mark + "old\n" + mark + "older"));
            Assert.Equal("notes without a mark", PluginUtil.GetUpdateInfo("notes without a mark"));
        }
    }

    public class SingleLockTests
    {
        [Fact]
        public void ASecondLockIsRefusedUntilTheFirstIsReleased()
        {
            // A GUID makes the lock name unique to this run.
            string name = "QuataVikTest_" + Guid.NewGuid();
            SingleLock first = new SingleLock();
            SingleLock second = new SingleLock();
            Assert.True(first.Lock(name));
            Assert.False(second.Lock(name));
            first.Unlock();
            // Once the first holder unlocks, the second can take the same name.
            Assert.True(second.Lock(name));
            second.Unlock();
        }
    }

    public class PluginQuitCheckTests
    {
        [Fact]
        public void TheMarkerTellsAnUncleanExit()
        {
            string directory = Path.Combine(Path.GetTempPath(), "quitcheck_" + Guid.NewGuid().ToString("N"));
            // The directory does not exist yet, so there is no marker.
            Assert.False(PluginQuitCheck.CheckTheFile(directory));
            PluginQuitCheck check = new PluginQuitCheck();
            // SetupFile leaves a marker that UninstallFile removes; a marker still present means
            // the uninstall step did not run.
            check.SetupFile(directory);
            Assert.True(PluginQuitCheck.CheckTheFile(directory));
            check.UninstallFile();
            Assert.False(PluginQuitCheck.CheckTheFile(directory));
        }
    }
}
