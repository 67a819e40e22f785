/*
 * Tests keyAlgo and SqlCommandMethodAttribute. InScratchFolder runs a key-writing call with the
 * current directory moved to a fresh temporary folder and returns the licence file it wrote there,
 * so tests never see each other's files. The key tests expect a trial key that starts with
 * "trial:" and that IsKeyValid accepts, and a full key written unchanged.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using cl;
using Selrelia.KeyAlgo;
using Xunit;

public class KeyAlgoTests
{
    static string InScratchFolder(Action job)
    {
        string before = Directory.GetCurrentDirectory();
        string folder = Directory.CreateTempSubdirectory().FullName;
        Directory.SetCurrentDirectory(folder);
        try
        {
            job();
            return File.ReadAllText(Path.Combine(folder, "GeneratePropertyClass.CreateField.lic"));
        }
        finally
        {
            // The current directory is shared by the whole process, so it is restored even when
            // the job throws.
            Directory.SetCurrentDirectory(before);
        }
    }

    [Fact]
    public void TrialKeyFileIsValid()
    {
        string text = InScratchFolder(keyAlgo.CreateTrialKey);
        Assert.StartsWith("trial:", text);
        Assert.True(keyAlgo.IsKeyValid(text));
    }

    [Fact]
    public void FullKeyFileHoldsTheKey()
    {
        Assert.Equal("ann:3.4.2024:abc", InScratchFolder(() => keyAlgo.CreateFullKey("ann:3.4.2024:abc")));
    }

    [Fact]
    public void IsKeyValidChecksLoginDateAndKey()
    {
        // Expected form is login:month.day.year:key; each false case changes one part: the day,
        // the login, the colon before the key, an empty login, an impossible date.
        string key = keyAlgo.CreateKey("ann", new DateTime(2024, 3, 4));
        Assert.True(keyAlgo.IsKeyValid("ann:3.4.2024:" + key));
        Assert.False(keyAlgo.IsKeyValid("ann:3.5.2024:" + key));
        Assert.False(keyAlgo.IsKeyValid("bob:3.4.2024:" + key));
        Assert.False(keyAlgo.IsKeyValid("ann:3.4.2024" + key));
        Assert.False(keyAlgo.IsKeyValid(":3.4.2024:" + key));
        Assert.False(keyAlgo.IsKeyValid("ann:31.31.2024:" + key));
    }

    [SqlCommandMethod(CommandType.StoredProcedure, "GetItems")]
    static void WithText() { }

    [SqlCommandMethod(CommandType.Text)]
    static void WithoutText() { }

    [Fact]
    public void SqlCommandMethodAttributeDescribesTheCommand()
    {
        SqlCommandMethodAttribute with = typeof(KeyAlgoTests).GetMethod("WithText", BindingFlags.NonPublic | BindingFlags.Static).GetCustomAttribute<SqlCommandMethodAttribute>();
        SqlCommandMethodAttribute without = typeof(KeyAlgoTests).GetMethod("WithoutText", BindingFlags.NonPublic | BindingFlags.Static).GetCustomAttribute<SqlCommandMethodAttribute>();
        Assert.Equal(CommandType.StoredProcedure, with.CommandType);
        Assert.Equal("GetItems", with.CommandText);
        Assert.Equal(CommandType.Text, without.CommandType);
        // The constructor without text leaves CommandText empty, not null.
        Assert.Equal("", without.CommandText);
    }
}
