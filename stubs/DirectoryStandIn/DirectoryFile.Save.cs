// Stand-in for the directory (see DirectoryFile.cs): writes the accounts back in the file's format,
// so that users, groups and memberships created or deleted through the directory API persist.
using System.IO;
using System.Linq;

namespace DirectoryStandIn
{
    public partial class DirectoryFile
    {
        /// <summary>Rewrites the file from the loaded entries (comment lines are not kept).</summary>
        public void Save(string path)
        {
            var lines = Domains.Select(d => "domain|" + d.Key + "|" + d.Value).ToList();
            if (EntraTenant.Length > 0)
                lines.Add("entra|" + EntraTenant);
            lines.AddRange(Accounts.Select(a => a.IsGroup
                ? string.Join("|", "group", a.Authority, a.Name, a.FriendlyName, a.Id)
                : string.Join("|", "user", a.Authority, a.Name, a.Password, a.FriendlyName, a.Email, a.Id, string.Join(";", a.Groups))));
            lines.AddRange(Computers.Select(c => string.Join("|", "computer", c.Authority, c.Name, c.DistinguishedName, string.Join(";", c.Groups))));
            File.WriteAllLines(path, lines);
        }
    }
}
