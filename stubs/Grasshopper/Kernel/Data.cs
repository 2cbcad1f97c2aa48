// Stand-in for Grasshopper's data trees (Grasshopper.Kernel.Data): written from the calls that
// selreTo makes, not the real Grasshopper library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>
    /// The address of a branch, such as {0;1}. Paths compare by value and sort index by index, a
    /// shorter path before a longer one that starts with it.
    /// </summary>
    public class GH_Path : IComparable<GH_Path>
    {
        private readonly int[] _indices;

        public GH_Path() : this(new int[0]) { }

        public GH_Path(params int[] indices)
        {
            _indices = (int[])(indices ?? new int[0]).Clone();
        }

        public GH_Path(GH_Path other) : this(other._indices) { }

        public int[] Indices => (int[])_indices.Clone();

        public int Length => _indices.Length;

        public GH_Path AppendElement(int element) => new GH_Path(_indices.Concat(new[] { element }).ToArray());

        public GH_Path PrependElement(int element) => new GH_Path(new[] { element }.Concat(_indices).ToArray());

        /// <summary>
        /// Drops the last index; the path of a single index stays as it is.
        /// </summary>
        public GH_Path CullElement() => _indices.Length < 2 ? new GH_Path(this) : new GH_Path(_indices.Take(_indices.Length - 1).ToArray());

        /// <summary>
        /// Drops the first index; the path of a single index stays as it is.
        /// </summary>
        public GH_Path CullFirstElement() => _indices.Length < 2 ? new GH_Path(this) : new GH_Path(_indices.Skip(1).ToArray());

        public bool IsCoincident(GH_Path other) => other != null && _indices.SequenceEqual(other._indices);

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(_indices.Length, other._indices.Length); i++)
            {
                int c = _indices[i].CompareTo(other._indices[i]);
                if (c != 0) return c;
            }
            return _indices.Length.CompareTo(other._indices.Length);
        }

        public override bool Equals(object obj) => obj is GH_Path p && IsCoincident(p);

        public override int GetHashCode() => _indices.Aggregate(17, (h, i) => h * 31 + i);

        public static bool operator ==(GH_Path a, GH_Path b) => ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));

        public static bool operator !=(GH_Path a, GH_Path b) => !(a == b);

        public override string ToString() => ToString(true);

        public string ToString(bool includeBraces) => includeBraces ? "{" + string.Join(";", _indices) + "}" : string.Join(";", _indices);

        /// <summary>
        /// Reads "{0;1}" (the braces may be left out).
        /// </summary>
        public static bool TryParse(string text, out GH_Path path)
        {
            path = null;
            if (text == null) return false;
            string t = text.Trim();
            if (t.StartsWith("{") && t.EndsWith("}")) t = t.Substring(1, t.Length - 2);
            var parts = t.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            var indices = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!int.TryParse(parts[i].Trim(), out indices[i])) return false;
            }
            path = new GH_Path(indices);
            return true;
        }
    }

    public enum GH_GraftMode
    {
        GraftAll,
        GraftNonEmpty
    }

    /// <summary>
    /// The untyped view of a data tree.
    /// </summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList get_Branch(int index);
        IList get_Branch(GH_Path path);
        GH_Path get_Path(int index);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void Flatten(GH_Path path);
    }

    /// <summary>
    /// A data tree: branches of goo kept sorted by their path. The lists handed out are the live
    /// branches.
    /// </summary>
    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        private readonly SortedList<GH_Path, List<T>> _branches = new SortedList<GH_Path, List<T>>();

        public GH_Structure() { }

        /// <summary>
        /// Copies the tree; with shallowCopy the items are shared, else each is duplicated.
        /// </summary>
        public GH_Structure(GH_Structure<T> other, bool shallowCopy)
        {
            foreach (var pair in other._branches)
            {
                _branches.Add(pair.Key, pair.Value.Select(g => shallowCopy || g == null ? g : (T)g.Duplicate()).ToList());
            }
        }

        public IList<GH_Path> Paths => _branches.Keys;

        public IList<List<T>> Branches => _branches.Values;

        public int PathCount => _branches.Count;

        /// <summary>
        /// Every item, nulls included.
        /// </summary>
        public int DataCount => _branches.Values.Sum(b => b.Count);

        public bool IsEmpty => DataCount == 0;

        public List<T> get_Branch(int index) => _branches.Values[index];

        public List<T> this[GH_Path path] => get_Branch(path);

        public List<T> get_Branch(GH_Path path) => _branches.TryGetValue(path, out var b) ? b : null;

        IList IGH_Structure.get_Branch(int index) => get_Branch(index);

        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);

        public List<T> get_DataList(GH_Path path) => get_Branch(path);

        public GH_Path get_Path(int index) => _branches.Keys[index];

        public bool PathExists(GH_Path path) => _branches.ContainsKey(path);

        /// <summary>
        /// The first item, or with skipNulls the first that is not null.
        /// </summary>
        public T get_FirstItem(bool skipNulls) => FlattenData().FirstOrDefault(g => !skipNulls || g != null);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var b))
            {
                b = new List<T>();
                _branches.Add(new GH_Path(path), b);
            }
            return b;
        }

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        /// <summary>
        /// Puts data at an index of a branch, padding the branch with nulls when it is shorter.
        /// </summary>
        public void Insert(T data, GH_Path path, int index)
        {
            var b = EnsurePath(path);
            while (b.Count < index) b.Add(default(T));
            if (index < b.Count) b[index] = data;
            else b.Add(data);
        }

        public bool RemovePath(GH_Path path) => _branches.Remove(path);

        public void Clear() => _branches.Clear();

        public GH_Structure<T> ShallowDuplicate() => new GH_Structure<T>(this, true);

        public void MergeStructure(GH_Structure<T> other)
        {
            foreach (var pair in other._branches) AppendRange(pair.Value, pair.Key);
        }

        /// <summary>
        /// Every item goes to a branch of its own, the item index appended to its path.
        /// </summary>
        public void Graft(GH_GraftMode mode)
        {
            var old = _branches.ToList();
            _branches.Clear();
            foreach (var pair in old)
            {
                if (pair.Value.Count == 0 && mode == GH_GraftMode.GraftAll) EnsurePath(pair.Key);
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    if (mode == GH_GraftMode.GraftNonEmpty && pair.Value[i] == null) continue;
                    Append(pair.Value[i], pair.Key.AppendElement(i));
                }
            }
        }

        public void Flatten(GH_Path path = null)
        {
            var all = FlattenData();
            _branches.Clear();
            AppendRange(all, path ?? new GH_Path(0));
        }

        public List<T> FlattenData() => _branches.Values.SelectMany(b => b).ToList();

        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => FlattenData().Where(g => !skipNulls || g != null).Cast<IGH_Goo>();

        public IEnumerable<T> NonNulls => FlattenData().Where(g => g != null);

        public IEnumerator<T> GetEnumerator() => FlattenData().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => $"Tree ({PathCount} branches, {DataCount} items)";
    }
}

namespace Grasshopper
{
    using Grasshopper.Kernel.Data;

    /// <summary>
    /// The untyped view of a DataTree, which a component hands to SetDataTree.
    /// </summary>
    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
    }

    /// <summary>
    /// A tree of plain values (not goo), kept sorted by path like GH_Structure.
    /// </summary>
    public class DataTree<T> : IGH_DataTree
    {
        private readonly SortedList<GH_Path, List<T>> _branches = new SortedList<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _branches.Keys;

        public List<T> Branch(GH_Path path) => _branches.TryGetValue(path, out var b) ? b : null;

        IList IGH_DataTree.get_Branch(GH_Path path) => Branch(path);

        public bool PathExists(GH_Path path) => _branches.ContainsKey(path);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var b))
            {
                b = new List<T>();
                _branches.Add(new GH_Path(path), b);
            }
            return b;
        }

        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);
    }
}
