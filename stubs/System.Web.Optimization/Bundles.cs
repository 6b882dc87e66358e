// Stand-in for System.Web.Optimization: bundles are named lists of files; Scripts/Styles.Render
// write one tag per file of a bundle (the unoptimized form), skipping files the IgnoreList names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace System.Web.Optimization
{
    public class Bundle
    {
        internal readonly List<string> Files = new List<string>();
        internal readonly string TagFormat;

        /// <summary>A bundle without a transform: it renders with the tag of the Scripts/Styles call naming it.</summary>
        public Bundle(string virtualPath) : this(virtualPath, null) { }

        protected Bundle(string virtualPath, string tagFormat)
        {
            Path = virtualPath;
            TagFormat = tagFormat;
        }

        public string Path { get; private set; }

        public virtual Bundle Include(params string[] virtualPaths)
        {
            Files.AddRange(virtualPaths);
            return this;
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath, "<script src=\"{0}\"></script>") { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath, "<link href=\"{0}\" rel=\"stylesheet\"/>") { }
    }

    /// <summary>File name patterns ("*.min.js", "*-vsdoc.js") left out of rendered bundles.</summary>
    public class IgnoreList
    {
        private readonly List<string> m_Patterns = new List<string> { "*.intellisense.js", "*-vsdoc.js", "*.debug.js", "*.min.js", "*.min.css" };

        public void Clear()
        {
            m_Patterns.Clear();
        }

        internal bool Ignores(string path)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            return m_Patterns.Any(p => p.StartsWith("*") ? name.EndsWith(p.Substring(1), StringComparison.OrdinalIgnoreCase) : name.Equals(p, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class BundleCollection : IEnumerable<Bundle>
    {
        private readonly Dictionary<string, Bundle> m_Bundles = new Dictionary<string, Bundle>(StringComparer.OrdinalIgnoreCase);

        public BundleCollection()
        {
            IgnoreList = new IgnoreList();
        }

        public IgnoreList IgnoreList { get; private set; }

        public void Add(Bundle bundle)
        {
            m_Bundles[bundle.Path] = bundle;
        }

        public Bundle GetBundleFor(string virtualPath)
        {
            Bundle bundle;
            return m_Bundles.TryGetValue(virtualPath, out bundle) ? bundle : null;
        }

        public IEnumerator<Bundle> GetEnumerator() => m_Bundles.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The tags of a bundle, or of a plain file path that names no bundle.</summary>
        internal string Render(string virtualPath, string tagFormat)
        {
            Bundle bundle = GetBundleFor(virtualPath);
            IEnumerable<string> files = bundle == null ? new[] { virtualPath } : bundle.Files.Where(f => !IgnoreList.Ignores(f));
            var html = new StringBuilder();
            foreach (string file in files)
                html.AppendLine(string.Format(bundle?.TagFormat ?? tagFormat, HttpUtility.HtmlAttributeEncode(VirtualPathUtility.ToAbsolute(file))));
            return html.ToString();
        }
    }

    public static class BundleTable
    {
        private static readonly BundleCollection s_Bundles = new BundleCollection();

        public static BundleCollection Bundles => s_Bundles;

        /// <summary>Recorded only: this stand-in always renders the files of a bundle one tag each.</summary>
        public static bool EnableOptimizations { get; set; }
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            return new HtmlString(string.Concat(paths.Select(p => BundleTable.Bundles.Render(p, "<script src=\"{0}\"></script>"))));
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths)
        {
            return new HtmlString(string.Concat(paths.Select(p => BundleTable.Bundles.Render(p, "<link href=\"{0}\" rel=\"stylesheet\"/>"))));
        }
    }
}
