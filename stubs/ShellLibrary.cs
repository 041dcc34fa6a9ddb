// Stand-in for the Windows API Code Pack shell library, which no registry here serves. It holds only
// the members that the program calls. Media tags are read and written through TagLibSharp, and a
// search folder walks the given folders on disk instead of asking Windows Search.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject : IDisposable
    {
        internal ShellObject(string path)
        {
            Properties = new ShellProperties(path);
        }

        public static ShellObject FromParsingName(string parsingName)
        {
            return new ShellObject(Path.GetFullPath(parsingName));
        }

        public ShellProperties Properties { get; private set; }

        // A shell object here is only a path, so there is nothing to release.
        public void Dispose()
        {
        }
    }

    public enum SearchConditionOperation
    {
        Equal
    }

    public enum SearchConditionType
    {
        Or
    }

    public class SearchCondition
    {
        internal readonly Func<string, bool> Matches;

        internal SearchCondition(Func<string, bool> matches)
        {
            Matches = matches;
        }
    }

    public static class SearchConditionFactory
    {
        /// <summary>
        /// Equal matches when any of the property's values equals the text, ignoring case as
        /// Windows Search does.
        /// </summary>
        public static SearchCondition CreateLeafCondition(PropertyKey propertyKey, string value, SearchConditionOperation operation)
        {
            return new SearchCondition(path => propertyKey.Read(path).Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Or matches when one of the conditions does, so an Or of none matches nothing.
        /// </summary>
        public static SearchCondition CreateAndOrCondition(SearchConditionType conditionType, bool simplify, params SearchCondition[] conditionNodes)
        {
            return new SearchCondition(path => conditionNodes.Any(c => c.Matches(path)));
        }
    }

    /// <summary>
    /// The files that meet the condition in the given folders and all their subfolders, read afresh
    /// each time it is enumerated. A folder that does not exist holds nothing.
    /// </summary>
    public class ShellSearchFolder : IEnumerable<ShellObject>, IDisposable
    {
        private readonly SearchCondition condition;
        private readonly string[] folders;

        public ShellSearchFolder(SearchCondition searchCondition, params string[] searchScopePath)
        {
            condition = searchCondition;
            folders = searchScopePath;
        }

        public IEnumerator<ShellObject> GetEnumerator()
        {
            return folders.Where(Directory.Exists)
                .SelectMany(f => Directory.EnumerateFiles(Path.GetFullPath(f), "*", SearchOption.AllDirectories))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(condition.Matches)
                .Select(path => new ShellObject(path))
                .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        // Nothing is held open between enumerations, so there is nothing to release.
        public void Dispose()
        {
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public class PropertyKey
    {
        internal readonly Func<string, string[]> Read;

        internal PropertyKey(Func<string, string[]> read)
        {
            Read = read;
        }
    }

    public static class SystemProperties
    {
        public static class System
        {
            /// <summary>The tag's performers; a file that TagLibSharp cannot read has none.</summary>
            public static readonly PropertyKey Author = new PropertyKey(path =>
            {
                try
                {
                    using (TagLib.File file = TagLib.File.Create(path))
                    {
                        return file.Tag.Performers;
                    }
                }
                catch (Exception)
                {
                    return new string[0];
                }
            });

            public static readonly PropertyKey ItemPathDisplay = new PropertyKey(path => new[] { path });
        }
    }

    public class ShellProperties
    {
        private readonly string path;

        internal ShellProperties(string path)
        {
            this.path = path;
            System = new ShellSystemProperties(path);
        }

        public ShellSystemProperties System { get; private set; }

        public ShellPropertyWriter GetPropertyWriter()
        {
            return new ShellPropertyWriter(path);
        }
    }

    public class ShellSystemProperties
    {
        internal ShellSystemProperties(string path)
        {
            ItemPathDisplay = new ShellProperty(path);
        }

        public ShellProperty ItemPathDisplay { get; private set; }
    }

    public class ShellProperty
    {
        internal ShellProperty(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    public class ShellPropertyWriter
    {
        private readonly string path;
        private TagLib.File file;

        internal ShellPropertyWriter(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Only System.Author can be written; the new values replace every old one.
        /// </summary>
        public void WriteProperty(PropertyKey key, object value)
        {
            if (key != SystemProperties.System.Author)
            {
                throw new NotSupportedException();
            }
            if (file == null)
            {
                file = TagLib.File.Create(path);
            }
            file.Tag.Performers = (string[])value;
        }

        /// <summary>Saves what was written.</summary>
        public void Close()
        {
            if (file != null)
            {
                file.Save();
                file.Dispose();
                file = null;
            }
        }
    }
}
