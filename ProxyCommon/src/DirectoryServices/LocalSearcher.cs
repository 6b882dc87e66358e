using System;
using System.DirectoryServices;
using System.Collections.Generic;

namespace Proxy.Common.DirectoryServices
{
    /// <summary>
    /// Lists local accounts through the WinNT provider, by case-insensitive prefix match against
    /// each name.
    /// </summary>
    public class LocalSearcher
    {
        /// <summary>
        /// Gets the machine name property
        /// </summary>
        public string MachineName { get; private set; }

        public LocalSearcher()
        {
            MachineName = System.Environment.MachineName;
        }

        /// <summary>
        /// Search users locally on the specified machine
        /// </summary>
        /// <param name="text">search text</param>
        /// <returns></returns>
        public List<DirectoryEntry> SearchUser(string text)
        {
            List<DirectoryEntry> searchResults = new List<DirectoryEntry>();
            try
            {
                string machine = "WinNT://" + MachineName + ",Computer";
                //Searching works based on a prefix match, so strip
                //trailing * characters from the search text.
                if (text.EndsWith("*"))
                {
                    // Every trailing "*" is removed; a "*" anywhere else is kept as a literal
                    // character and will rarely match.
                    text = text.TrimEnd('*');
                }
                // Everything up to the first backslash is dropped, whatever the prefix is, so
                // "OTHERPC\bob" also searches locally for "bob".
                if (text.IndexOf("\\") != -1)
                {
                    //Strip domain name or machine name till the username
                    text = text.Substring(text.IndexOf("\\") + 1);
                }
                //filter is case sensitive. We need ci
                string textToSearch = text.ToLower();
                using (DirectoryEntry root = new DirectoryEntry(machine))
                {
                    root.Children.SchemaFilter.Add("User");//show users only
                    foreach (DirectoryEntry child in root.Children)
                    {
                        //search in both username and more info 
                        if (child.Name.ToLower().StartsWith(textToSearch))
                        {
                            searchResults.Add(child);
                        }
                        else
                        {
                            //try More info
                            if (child.Properties["FullName"].Value.ToString().ToLower().StartsWith(textToSearch))
                            {
                                searchResults.Add(child);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Returned entries are not disposed here; the caller owns them.
                throw;
            }
            return searchResults;
        }


        /// <summary>
        /// Searches for groups locally on the specified machine
        /// </summary>
        /// <param name="text">text to search</param>
        /// <returns></returns>
        public List<DirectoryEntry> SearchGroup(string text)
        {
            List<DirectoryEntry> searchResults = new List<DirectoryEntry>();
            try
            {
                string machine = "WinNT://" + MachineName + ",Computer";
                //Searching works based on a prefix match, so a pattern
                //such as "abc*" is reduced to "abc".
                //So strip the *
                if (text.EndsWith("*"))
                {
                    text = text.TrimEnd('*');
                }
                using (DirectoryEntry root = new DirectoryEntry(machine))
                {
                    root.Children.SchemaFilter.Add("Group");//show groups only
                    // Unlike SearchUser, groups are matched on name only, not on any description
                    // property.
                    if (text.IndexOf("\\") != -1)
                    {
                        //Strip domain name or machine name till the groupname
                        text = text.Substring(text.IndexOf("\\") + 1);
                    }
                    foreach (DirectoryEntry child in root.Children)
                    {
                        //filter is case sensitive. We need ci
                        if (child.Name.ToLower().StartsWith(text.ToLower()))
                        {
                            searchResults.Add(child);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return searchResults;
        }

    }
}
