/*
 * Checks that Updater offers only versions above the running one, compares fields as numbers, and
 * rejects text that is not a version.
 */
using System;
using MelreZa;
using Xunit;

public class UpdaterTests
{
    [Fact]
    public void UpdateCheckOffersOnlyAVersionAboveTheRunningOne()
    {
        string current = Updater.GetCurrentVersion();
        var v = new Version(current);

        Assert.True(Updater.IsNewer($"{v.Major}.{v.Minor}.{v.Build + 1}", current));
        Assert.False(Updater.IsNewer(current, current));
    }

    [Fact]
    public void IsNewerComparesFieldsAsNumbersAndRejectsUnparseableInput()
    {
        // Compared as text, "1.10.0" would sort below "1.9.0".
        Assert.True(Updater.IsNewer("1.10.0", "1.9.0"));
        Assert.False(Updater.IsNewer("1.2", "1.2.0"));
        Assert.False(Updater.IsNewer("latest", "1.0.0"));
    }
}
