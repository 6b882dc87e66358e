/*
 * Resolves failed assembly loads in the current application domain from assemblies embedded as
 * manifest resources of the executing assembly. Attach subscribes ResolveAssembly to
 * AppDomain.AssemblyResolve once. Each event then checks a cache of names that failed before, then
 * the assemblies already loaded, then the embedded resources, inflating any resource whose name
 * ends in ".compressed". The failure cache is shared across threads behind a lock, while
 * assemblyNames is filled in the static constructor and only read afterwards.
 */
namespace Costura
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.IO;
  using System.IO.Compression;
  using System.Reflection;
  using System.Threading;

  [ExcludeFromCodeCoverage]
  internal static class AssemblyLoader
  {
    /// <summary>
    /// Guards only nullCache; the name tables take no lock because nothing writes them after static
    /// initialisation.
    /// </summary>
    private static object nullCacheLock = new object();
    /// <summary>
    /// Keyed by the full requested name from the event, so a request differing only in version or
    /// token is looked up again; only key presence matters.
    /// </summary>
    private static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
    private static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
    /// <summary>
    /// The static constructor adds no entries, so lookups here return null and assemblies load
    /// without symbol data.
    /// </summary>
    private static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

    static AssemblyLoader()
    {
      // Keys are lowercase because ReadFromEmbeddedResources lowercases the requested simple name
      // before looking it up.
      assemblyNames.Add("brandinfomanaged", "costura.brandinfomanaged.dll.compressed");
      assemblyNames.Add("costura", "costura.costura.dll.compressed");
      assemblyNames.Add("interop.apphostadminlibrary", "costura.interop.apphostadminlibrary.dll.compressed");
      assemblyNames.Add("microsoft.web.administration", "costura.microsoft.web.administration.dll.compressed");
      assemblyNames.Add("proxydbhelper", "costura.proxydbhelper.dll.compressed");
      assemblyNames.Add("proxyinstallersharedlib", "costura.proxyinstallersharedlib.dll.compressed");
      assemblyNames.Add("proxyinterface", "costura.proxyinterface.dll.compressed");
      assemblyNames.Add("proxylog", "costura.proxylog.dll.compressed");
      assemblyNames.Add("prxcertificatelib", "costura.prxcertificatelib.dll.compressed");
    }

    public static void Attach()
    {
      // Exchange stores 1 and returns the previous value, so only the first caller, even across
      // threads, adds the handler.
      if (Interlocked.Exchange(ref isAttached, 1) == 1)
      {
        return;
      }

      var currentDomain = AppDomain.CurrentDomain;
      currentDomain.AssemblyResolve += ResolveAssembly;
    }


    /// <summary>
    /// Maps a missing culture to "", the same name the invariant culture has, so both compare
    /// equal.
    /// </summary>
    private static string CultureToString(CultureInfo culture)
    {
      if (culture == null)
      {
        return "";
      }

      return culture.Name;
    }

    private static Assembly ReadExistingAssembly(AssemblyName name)
    {
      var currentDomain = AppDomain.CurrentDomain;
      var assemblies = currentDomain.GetAssemblies();

      foreach (var assembly in assemblies)
      {
        var assemblyName = assembly.GetName();

        // Version and public key token are ignored; the first loaded assembly with the same simple
        // name and culture, compared case-insensitively, is returned.
        if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
        {
          return assembly;
        }
      }

      return null;
    }

    private static void CopyTo(Stream source, Stream destination)
    {
      // Copies in 81920-byte chunks until Read returns 0 at end of stream.
      byte[] buffer = new byte[81920];
      int read;

      while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
      {
        destination.Write(buffer, 0, read);
      }
    }

    private static Stream LoadStream(string fullName)
    {
      var thisAssembly = Assembly.GetExecutingAssembly();

      if (fullName.EndsWith(".compressed"))
      {
        using (var arrStream = thisAssembly.GetManifestResourceStream(fullName))
        {
          using (var deflateStream = new DeflateStream(arrStream, CompressionMode.Decompress))
          {
            MemoryStream ms = new MemoryStream();
            CopyTo(deflateStream, ms);
            // Rewinds so ReadStream starts at byte 0; the using blocks dispose the resource and
            // deflate streams, while the caller disposes the returned MemoryStream.
            ms.Position = 0;
            return ms;
          }
        }
      }
      // Uncompressed names return the manifest stream directly, which is null when no such
      // resource exists.
      return thisAssembly.GetManifestResourceStream(fullName);
    }

    private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
    {
      string resourceName;

      if (resourceNames.TryGetValue(name, out resourceName))
      {
        return LoadStream(resourceName);
      }

      return null;
    }

    private static byte[] ReadStream(Stream stream)
    {
      // The buffer is sized from Length, which the MemoryStream from LoadStream reports.
      byte[] buffer = new byte[stream.Length];
      stream.Read(buffer, 0, buffer.Length);
      return buffer;
    }

    private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
    {
      // Example: "ProxyLog, Culture=neutral" becomes key "proxylog" and resource
      // "costura.proxylog.dll.compressed"; a culture such as "fr-FR" makes the key
      // "fr-FR.proxylog", which has no entry.
      var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
      if (requestedAssemblyName.CultureInfo != null && !String.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
      {
        assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
      }

      byte[] assemblyData;

      // A null stream from LoadStream is allowed here, since using skips Dispose on null.
      using (var stream = LoadStream(assemblyNames, assemblyName))
      {
        if (stream == null)
        {
          return null;
        }
        assemblyData = ReadStream(stream);
      }

      using (var stream = LoadStream(symbolNames, assemblyName))
      {
        if (stream != null)
        {
          var symbolData = ReadStream(stream);
          return Assembly.Load(assemblyData, symbolData);
        }
      }

      return Assembly.Load(assemblyData);
    }

    public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
    {
      lock (nullCacheLock)
      {
        // Names that failed before return null at once without repeating the search.
        if (nullCache.ContainsKey(e.Name))
        {
          return null;
        }
      }

      AssemblyName threadSafeName = new AssemblyName(e.Name);

      var existingAssembly = ReadExistingAssembly(threadSafeName);
      if (existingAssembly != null)
      {
        return existingAssembly;
      }

      var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, threadSafeName);
      if (assembly == null)
      {
        lock (nullCacheLock)
        {
          // The name is cached before any retargetable fallback, so later requests for it return
          // null whatever that load does.
          nullCache[e.Name] = true;
        }

        // Retargetable names are handed back to the runtime's normal loader.
        if ((threadSafeName.Flags & AssemblyNameFlags.Retargetable) != 0)
        {
          assembly = Assembly.Load(threadSafeName);
        }
      }

      return assembly;
    }


    private static int isAttached;
  }
}
