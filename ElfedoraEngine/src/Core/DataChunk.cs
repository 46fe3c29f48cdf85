/*
 * Saves and loads trees of DataChunk objects in a tagged binary format. File.Save writes an
 * eight-byte magic number and a two-byte version taken from the chunk class's attributes.
 * DataChunk.System_Write then writes the chunk's type name, its public instance fields, its named
 * properties and its named child chunks, with each value prefixed by a one-byte tag from
 * WriteValue. File.Load checks that header against T and hands a new T to System_Read, which reads
 * the same three sections in the same order and rebuilds child chunks by recursion, finding their
 * types through File.System_FindType. Data is a byte buffer that can be stored as one such value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

/// <summary>
/// The engine's save format: a chunk holds its public fields, named properties and named child
/// chunks. File.Save writes it with the MagicNumber and ChunkVersion of its class.
/// </summary>
public class DataChunk
{
    /// <summary>
    /// Each value must be of a type WriteValue handles, but the check only happens at save time,
    /// where any other type throws NotSupportedException.
    /// </summary>
    private Dictionary<string, object> _properties = new Dictionary<string, object>();
    /// <summary>
    /// Filled lazily by GetChunk and from the stream by System_Read.
    /// </summary>
    private Dictionary<string, DataChunk> _chunks = new Dictionary<string, DataChunk>();

    /// <summary>
    /// Adding a name again replaces its value.
    /// </summary>
    public void AddProperty(string pName, object pValue)
    {
        _properties[pName] = pValue;
    }

    public T GetProperty<T>(string pName)
    {
        // A missing name throws KeyNotFoundException; a stored value of another type fails at the
        // cast.
        return (T)GetProperty(pName, true);
    }

    /// <summary>
    /// A missing name throws when pThrow is set, otherwise gives null.
    /// </summary>
    public object GetProperty(string pName, bool pThrow)
    {
        object value;
        // When pThrow is false, a stored null and a missing name both come back as null.
        if (!_properties.TryGetValue(pName, out value) && pThrow)
            throw new KeyNotFoundException("No property '" + pName + "' in " + GetType().Name);
        return value;
    }

    /// <summary>
    /// The child chunk of that name, made empty on first use.
    /// </summary>
    public T GetChunk<T>(string pName) where T : DataChunk, new()
    {
        DataChunk chunk;
        // A name already held by a chunk of another type is kept, and the cast below then throws
        // InvalidCastException.
        if (!_chunks.TryGetValue(pName, out chunk))
            _chunks[pName] = chunk = new T();
        return (T)chunk;
    }

    private IEnumerable<FieldInfo> fields
    {
        // Sorting by ordinal name gives the same field order on every write, whatever order
        // reflection returns; reading matches fields by name.
        get { return GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.Name, StringComparer.Ordinal); }
    }

    internal void System_Write(BinaryWriter w)
    {
        // Lets System_Read rebuild the same subclass when it is not given an instance to fill.
        w.Write(GetType().FullName);
        List<FieldInfo> fieldList = fields.ToList();
        // Each section is a count followed by that many name/value pairs; System_Read reads the
        // three sections in this same order.
        w.Write(fieldList.Count);
        foreach (FieldInfo f in fieldList)
        {
            w.Write(f.Name);
            WriteValue(w, f.GetValue(this));
        }
        w.Write(_properties.Count);
        foreach (KeyValuePair<string, object> p in _properties)
        {
            w.Write(p.Key);
            WriteValue(w, p.Value);
        }
        w.Write(_chunks.Count);
        foreach (KeyValuePair<string, DataChunk> c in _chunks)
        {
            w.Write(c.Key);
            // A child is written inline with its own type name but without any magic number or
            // version header.
            c.Value.System_Write(w);
        }
    }

    internal static DataChunk System_Read(BinaryReader r, DataChunk pInto = null)
    {
        string typeName = r.ReadString();
        // When pInto is given, as File.Load does, the stored name is read only to skip it. An
        // unknown name falls back to plain DataChunk, which has no public fields, so every stored
        // field value is then read and dropped.
        DataChunk chunk = pInto ?? (DataChunk)Activator.CreateInstance(File.System_FindType(typeName) ?? typeof(DataChunk));
        for (int i = r.ReadInt32(); i > 0; i--)
        {
            FieldInfo f = chunk.GetType().GetField(r.ReadString(), BindingFlags.Public | BindingFlags.Instance);
            // The value is read before the field is checked so that the stream stays aligned when
            // a saved field no longer exists; SetValue throws if the value does not fit the
            // field's type.
            object value = ReadValue(r);
            if (f != null)
                f.SetValue(chunk, value);
        }
        for (int i = r.ReadInt32(); i > 0; i--)
        {
            string name = r.ReadString();
            chunk._properties[name] = ReadValue(r);
        }
        for (int i = r.ReadInt32(); i > 0; i--)
        {
            string name = r.ReadString();
            // Nested chunks are always created from their stored type name, never filled into an
            // existing instance.
            chunk._chunks[name] = System_Read(r);
        }
        return chunk;
    }

    /// <summary>
    /// Files store these members as byte values, so inserting or reordering members changes what
    /// existing files decode to.
    /// </summary>
    private enum Tag : byte { Null, Int, Float, String, Bool, Double, Long, Enum, Data, Point, Vec2, Color, Chunk, List }

    private static void WriteValue(BinaryWriter w, object v)
    {
        if (v == null) { w.Write((byte)Tag.Null); return; }
        Type t = v.GetType();
        // Stores the enum's assembly-qualified type name and its value widened to long; for
        // example, an int-based enum value 3 becomes the name followed by eight bytes holding 3.
        if (t.IsEnum) { w.Write((byte)Tag.Enum); w.Write(t.AssemblyQualifiedName); w.Write(Convert.ToInt64(v)); }
        else if (v is int) { w.Write((byte)Tag.Int); w.Write((int)v); }
        else if (v is float) { w.Write((byte)Tag.Float); w.Write((float)v); }
        else if (v is string) { w.Write((byte)Tag.String); w.Write((string)v); }
        else if (v is bool) { w.Write((byte)Tag.Bool); w.Write((bool)v); }
        else if (v is double) { w.Write((byte)Tag.Double); w.Write((double)v); }
        else if (v is long) { w.Write((byte)Tag.Long); w.Write((long)v); }
        else if (v is Data) { w.Write((byte)Tag.Data); byte[] b = ((Data)v).ToArray(); w.Write(b.Length); w.Write(b); }
        else if (v is Point) { Point p = (Point)v; w.Write((byte)Tag.Point); w.Write(p.x); w.Write(p.y); }
        else if (v is Vec2) { Vec2 p = (Vec2)v; w.Write((byte)Tag.Vec2); w.Write(p.x); w.Write(p.y); }
        else if (v is Color) { Color c = (Color)v; w.Write((byte)Tag.Color); w.Write(new byte[] { c.r, c.g, c.b, c.a }); }
        else if (v is DataChunk) { w.Write((byte)Tag.Chunk); ((DataChunk)v).System_Write(w); }
        else if (v is IList)
        {
            w.Write((byte)Tag.List);
            // The concrete list type is stored so that ReadValue can create it again through its
            // parameterless constructor; each element carries its own tag, so mixed element types
            // can be read back.
            w.Write(t.AssemblyQualifiedName);
            IList list = (IList)v;
            w.Write(list.Count);
            foreach (object o in list)
                WriteValue(w, o);
        }
        else
            throw new NotSupportedException("A DataChunk cannot hold a " + t.Name);
    }

    private static object ReadValue(BinaryReader r)
    {
        // Each case reads exactly the bytes that the matching WriteValue branch wrote.
        switch ((Tag)r.ReadByte())
        {
            case Tag.Null: return null;
            case Tag.Int: return r.ReadInt32();
            case Tag.Float: return r.ReadSingle();
            case Tag.String: return r.ReadString();
            case Tag.Bool: return r.ReadBoolean();
            case Tag.Double: return r.ReadDouble();
            case Tag.Long: return r.ReadInt64();
            // If the enum type cannot be found on load, the raw long is returned instead.
            case Tag.Enum: { Type t = Type.GetType(r.ReadString()); long v = r.ReadInt64(); return t != null ? Enum.ToObject(t, v) : (object)v; }
            case Tag.Data: return new Data(r.ReadBytes(r.ReadInt32()));
            case Tag.Point: return new Point(r.ReadInt32(), r.ReadInt32());
            case Tag.Vec2: return new Vec2(r.ReadSingle(), r.ReadSingle());
            // Channels come back in the order they were written: r, g, b, a.
            case Tag.Color: { byte[] c = r.ReadBytes(4); return new Color(c[0], c[1], c[2], c[3]); }
            case Tag.Chunk: return System_Read(r);
            case Tag.List:
                {
                    IList list = (IList)Activator.CreateInstance(Type.GetType(r.ReadString()));
                    for (int i = r.ReadInt32(); i > 0; i--)
                        list.Add(ReadValue(r));
                    return list;
                }
        }
        // Reached only for a tag byte outside Tag's members.
        throw new InvalidDataException("Unknown value in DataChunk");
    }
}

/// <summary>
/// A binary buffer: writes go to the end, reads come from the start (or from SeekToStart).
/// </summary>
public class Data
{
    /// <summary>
    /// The writer and the reader share this one stream, so each call sets its position: Write to
    /// the end, Read to _readPosition.
    /// </summary>
    private MemoryStream _stream = new MemoryStream();
    private BinaryWriter _writer;
    private BinaryReader _reader;
    /// <summary>
    /// The offset of the next read, kept apart because Write moves the stream's position to the
    /// end.
    /// </summary>
    private long _readPosition;
    public bool compressed;

    public Data(bool pCompressed)
    {
        compressed = pCompressed;
        _writer = new BinaryWriter(_stream);
        _reader = new BinaryReader(_stream);
    }

    internal Data(byte[] pBytes) : this(false)
    {
        // Bytes loaded from a DataChunk become readable from offset 0, and later writes append
        // after them.
        _stream.Write(pBytes, 0, pBytes.Length);
    }

    internal byte[] ToArray()
    {
        return _stream.ToArray();
    }

    public void SeekToStart()
    {
        // Only the read cursor moves and the bytes stay, so a buffer can be read again from its
        // start.
        _readPosition = 0;
    }

    /// <summary>
    /// Takes an int, float, bool, string, Vec2 or Point.
    /// </summary>
    public void Write(object pValue)
    {
        _stream.Position = _stream.Length;
        if (pValue is int) _writer.Write((int)pValue);
        else if (pValue is float) _writer.Write((float)pValue);
        else if (pValue is bool) _writer.Write((bool)pValue);
        else if (pValue is string) _writer.Write((string)pValue);
        else if (pValue is Vec2) { _writer.Write(((Vec2)pValue).x); _writer.Write(((Vec2)pValue).y); }
        else if (pValue is Point) { _writer.Write(((Point)pValue).x); _writer.Write(((Point)pValue).y); }
        else throw new NotSupportedException("Data cannot hold a " + (pValue == null ? "null" : pValue.GetType().Name));
    }

    public T Read<T>()
    {
        // Reading past the written bytes throws EndOfStreamException from BinaryReader.
        _stream.Position = _readPosition;
        object v;
        if (typeof(T) == typeof(int)) v = _reader.ReadInt32();
        else if (typeof(T) == typeof(float)) v = _reader.ReadSingle();
        else if (typeof(T) == typeof(bool)) v = _reader.ReadBoolean();
        else if (typeof(T) == typeof(string)) v = _reader.ReadString();
        else if (typeof(T) == typeof(Vec2)) v = new Vec2(_reader.ReadSingle(), _reader.ReadSingle());
        else if (typeof(T) == typeof(Point)) v = new Point(_reader.ReadInt32(), _reader.ReadInt32());
        else throw new NotSupportedException("Data cannot read a " + typeof(T).Name);
        // Saved only after a successful read, so a failed read leaves the cursor where it was.
        _readPosition = _stream.Position;
        return (T)v;
    }

    public int ReadInt() { return Read<int>(); }
    public string ReadString() { return Read<string>(); }
}

/// <summary>
/// The engine's files: DataChunk save and load, the game directory and the file helpers.
/// </summary>
public static class File
{
    /// <summary>
    /// The executable's folder, relative to the working folder that the engine sets to it at start
    /// (so the art folder's paths keep working when the file helpers trim a leading slash).
    /// </summary>
    public static string gameDirectory { get { return "./"; } }

    public static void System_Startup()
    {
        // From here on, relative paths, including gameDirectory, resolve against the executable's
        // folder.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
    }

    /// <summary>
    /// Writes the chunk's magic number and version, then the chunk; missing folders are made.
    /// </summary>
    public static void Save(DataChunk pData, string pPath)
    {
        string dir = Path.GetDirectoryName(pPath);
        // A bare file name has an empty directory part, and no folder is made for it.
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        // File.Create truncates an existing file.
        using (BinaryWriter w = new BinaryWriter(System.IO.File.Create(pPath)))
        {
            MagicNumberAttribute magic = pData.GetType().GetCustomAttribute<MagicNumberAttribute>();
            ChunkVersionAttribute version = pData.GetType().GetCustomAttribute<ChunkVersionAttribute>();
            // A class without these attributes writes 0 for both, and Load then expects 0 back.
            w.Write(magic != null ? magic.value : 0UL);
            w.Write(version != null ? version.value : (ushort)0);
            pData.System_Write(w);
        }
    }

    /// <summary>
    /// Refuses a file whose magic number is not T's, or whose version is newer than T's.
    /// </summary>
    public static T Load<T>(string pPath) where T : DataChunk, new()
    {
        using (BinaryReader r = new BinaryReader(System.IO.File.OpenRead(pPath)))
        {
            MagicNumberAttribute magic = typeof(T).GetCustomAttribute<MagicNumberAttribute>();
            ChunkVersionAttribute version = typeof(T).GetCustomAttribute<ChunkVersionAttribute>();
            ulong fileMagic = r.ReadUInt64();
            ushort fileVersion = r.ReadUInt16();
            // The version check lets older files through: with T at version 3, a file of version 2
            // loads and one of version 4 is refused.
            if (fileMagic != (magic != null ? magic.value : 0UL))
                throw new InvalidDataException(pPath + " is not a " + typeof(T).Name + " file");
            if (fileVersion > (version != null ? version.value : 0))
                throw new InvalidDataException(pPath + " is of a newer version than " + typeof(T).Name + " reads");
            // Filling a new T means the result is always a T, whatever type name the file holds at
            // its root.
            T chunk = new T();
            DataChunk.System_Read(r, chunk);
            return chunk;
        }
    }

    internal static Type System_FindType(string pFullName)
    {
        // The first assembly, in load order, that defines the name wins.
        foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type t = a.GetType(pFullName);
            if (t != null)
                return t;
        }
        return null;
    }

    public static bool Exists(string pPath) { return System.IO.File.Exists(pPath); }
    public static bool DirectoryExists(string pPath) { return Directory.Exists(pPath); }
    /// <summary>
    /// Removes a file, or a folder with what it holds.
    /// </summary>
    public static void Delete(string pPath)
    {
        // A folder is deleted recursively; for a path that does not exist, System.IO.File.Delete
        // does nothing.
        if (Directory.Exists(pPath))
            Directory.Delete(pPath, true);
        else
            System.IO.File.Delete(pPath);
    }
    public static string GetFileName(string pPath) { return Path.GetFileName(pPath); }
    public static string GetFileNameWithoutExtension(string pPath) { return Path.GetFileNameWithoutExtension(pPath); }
    /// <summary>
    /// In name order, whatever order the file system keeps.
    /// </summary>
    public static string[] GetFiles(string pPath, string pFilter, SearchOption pOption) { return Sorted(Directory.GetFiles(pPath, pFilter, pOption)); }
    public static string[] GetDirectories(string pPath, string pFilter) { return Sorted(Directory.GetDirectories(pPath, pFilter)); }

    private static string[] Sorted(string[] pPaths)
    {
        // Sorts the array in place without regard to case, so "b.png" comes after "A.png".
        Array.Sort(pPaths, StringComparer.OrdinalIgnoreCase);
        return pPaths;
    }
}
