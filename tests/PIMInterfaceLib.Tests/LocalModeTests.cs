using System;
using System.IO;
using System.Runtime.InteropServices;
using Proxy.Identity.PIMInterfaceLib;
using Xunit;

public class LocalModeTests
{
    static LocalModeTests()
    {
        string file = Path.Combine(Path.GetTempPath(), "pim-lib-directory.txt");
        File.WriteAllLines(file, new[]
        {
            "domain|CORP|corp.example.com",
            "user|CORP|alice|pw|Alice Example|alice@corp.example.com|S-1|Admins",
            "user|CORP|albert|pw|Albert|albert@corp.example.com|S-2|",
            "group|CORP|Admins|Administrators|S-9",
            "computer|CORP|PC01|CN=PC01,DC=corp|CN=A,DC=corp;CN=B,DC=corp",
        });
        Environment.SetEnvironmentVariable("PROXY_DIRECTORY_FILE", file);
    }

    [Fact]
    public void SearchFindsUsersOfTheAuthorityByPrefix()
    {
        var pim = new PIMInterface_v11();
        Assert.Equal("CORP (corp.example.com)," + Environment.MachineName, pim.accountAuthorities);
        var found = pim.SearchForAccounts("CORP (corp.example.com)", "al", PIMSearchFlags.Users, 0);
        Assert.Equal(2, found.Count);
        Assert.Equal("alice@corp.example.com", found.Item(0).name);
    }

    [Fact]
    public void PreferSAMAccountNameGivesDomainNames()
    {
        var pim = new PIMInterface_v11();
        pim.configuration.localAccessFlags = PIMLocalAccessFlags.PreferSAMAccountName;
        Assert.True(pim.SearchForAccounts("CORP", "alice", PIMSearchFlags.Users | PIMSearchFlags.Groups, 10).isItem(@"CORP\alice"));
    }

    [Fact]
    public void SizeLimitOutOfBoundsIsRefused()
    {
        Assert.ThrowsAny<Exception>(() => new PIMInterface_v11().SearchForAccounts("CORP", "a", PIMSearchFlags.Users, -1));
    }

    [Fact]
    public void ComputerMembershipsAreJoinedWithSemicolons()
    {
        Assert.Equal("CN=A,DC=corp;CN=B,DC=corp", new PIMInterface_v11().GetMembershipsForComputer("CORP (corp.example.com)", "pc01"));
    }

    [Fact]
    public void TokensCannotBeValidatedWithoutAServer()
    {
        string groups;
        Assert.Throws<COMException>(() => new PIMInterface_v11().ValidateToken("token", null, out groups));
    }
}
