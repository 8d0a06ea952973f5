/*
 * Keeps a binary-serialized list of chunk objects in a config file. A constructor resolves the
 * full path, waits on a named mutex derived from it, and loads the root. The root comes from a
 * process-wide cache when the file's last write time matches, or by deserializing the file, or as
 * an empty root when reading fails. A read-only instance releases the mutex at once. A writable
 * one holds it until Dispose, which rewrites the file as the root followed by an end marker,
 * refreshes the cache and then releases it. Chunks are kept one per exact runtime type.
 */
namespace SmartHelp3 {
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

/// <exclude/>
[Serializable]
[System.Runtime.InteropServices.ComVisibleAttribute(false)]
public sealed class SaveFile : IDisposable {
    /// <summary>
    /// Path used by the constructors that take no path; computed once when the type is first used.
    /// </summary>
    static readonly string global_config = SmartHelp.GetGlobalConfigFile();

    private bool read_only;
    private string config_file;
    private Mutex mutex;

    /// <exclude/>
    public SaveFile() {
	Init(global_config, false);
    }
    /// <exclude/>
    public SaveFile(bool read_only) {
	Init(global_config, read_only);
    }
    /// <exclude/>
    public SaveFile(string path) {
	Init(path, false);
    }
    /// <exclude/>
    public SaveFile(string path, bool read_only) {
	Init(path, read_only);
    }

    [Serializable] private sealed class SaveFile_Root {
	public int version = 1;
	public ArrayList chunks = new ArrayList();
    }
    [Serializable] private sealed class SaveFile_EndMark {
	private SaveFile_EndMark() {}
	public static readonly SaveFile_EndMark end_mark = new SaveFile_EndMark();
    }

    private SaveFile_Root root;

    /// <summary>
    /// Keyed by full path. Roots are held weakly, so a collected root only forces the next Init to
    /// read the file again.
    /// </summary>
    static readonly Hashtable cache = new eldanix.myCIHashtable();
    private sealed class CacheEntry {
	/// <summary>last write time of file used to create this object</summary>
	public DateTime timestamp;
	
	public readonly WeakReference root;
	public CacheEntry(DateTime timestamp, SaveFile_Root root) {
	    this.timestamp = timestamp;
	    this.root = new WeakReference(root);
	}
    }

    // finalizer -- its thread holds neither the mutex nor the monitor that guard the file, so
    // it releases nothing and writes nothing: a writable SaveFile never disposed is dropped
    ~SaveFile() {
	read_only = true;
	Dispose();
    }
    // IDesposable
    /// <exclude/>
    public void Dispose() {
	if (!read_only && config_file != null) {
	    try {
		// FileMode.Create truncates any existing file, and FileShare.None keeps other opens out
		// while the root and end marker are written.
		using (FileStream s = File.Open(config_file, FileMode.Create, FileAccess.ReadWrite, FileShare.None)) {
		    BinaryFormatter f = new BinaryFormatter();
		    f.Serialize(s, root);
		    f.Serialize(s, SaveFile_EndMark.end_mark);
		}
		// update the cache
		cache[config_file] = new CacheEntry(File.GetLastWriteTime(config_file), root);
	    } catch (Exception e) { MessageBox.Show("Writting configuration file '"+config_file+"' failed with following message:\n\n"+e.ToString()); }
	    // Reached only by a writable instance, which has held the mutex since Init; the release
	    // runs even when writing failed, because the catch only shows a message.
	    Monitor.Exit(mutex);
	    mutex.ReleaseMutex();
	    mutex.Close();
	}
	GC.SuppressFinalize(this);
	// Marking the instance read-only makes a second Dispose skip the write and the mutex release.
	read_only = true;
    }

    private void Init(string filename, bool ro) {
	// Cleared before validation so that, if the argument check throws, Dispose finds no path to
	// write.
	config_file = null;
	if (filename == null || filename.Length == 0) throw new ArgumentNullException("filename");
	read_only = ro;
	config_file = Path.GetFullPath(filename);
	// The name is built from the full path with spaces turned into '_' and backslashes into '$';
	// for example C:\My Docs\a.cfg gives SmartHelp3_mutex_C:$My_Docs$a.cfg.
	mutex = new Mutex(false, "SmartHelp3_mutex_"+config_file.Replace(' ', '_').Replace('\\', '$'));
	mutex.WaitOne();
	Monitor.Enter(mutex);
	// find in cache
	try {
	    CacheEntry ce = cache[config_file] as CacheEntry;
	    // A hit needs a matching timestamp and a live weak target; otherwise root stays null and
	    // the file is read.
	    if (ce != null && File.GetLastWriteTime(config_file) == ce.timestamp) {
		root = ce.root.Target as SaveFile_Root;
	    }
	} catch(Exception) {}
	// read the file and update the cache
	if (root == null) {
	    try {
		using (FileStream s = File.Open(config_file, FileMode.Open, FileAccess.Read, FileShare.Read)) {
		    BinaryFormatter f = new BinaryFormatter();
		    f.Binder = new myBinder();
		    root = (SaveFile_Root) f.Deserialize(s);
		    cache[config_file] = new CacheEntry(File.GetLastWriteTime(config_file), root);
		}
	    } catch {
		// Any failure, such as a missing file or unreadable data, yields an empty version-1 root,
		// and no cache entry is added.
		root = new SaveFile_Root();
	    }
	}
	
	// Instances that obtain the same cached root share one object, so chunk changes made through
	// one are seen by the others.
	if (read_only) {
	    Monitor.Exit(mutex);
	    mutex.ReleaseMutex();
	    mutex.Close();
	}
    }
    
    /// <exclude/>
    public SaveFile AddChunk(Chunk chunk) {
	// Matching is on exact runtime type, not subclasses; the first chunk of that type is replaced
	// in place, keeping its position.
	for(int i = 0; i < root.chunks.Count; i++)
	    if (root.chunks[i].GetType() == chunk.GetType()) {
		root.chunks[i] = chunk;
		return this;
	    }
	root.chunks.Add(chunk);
	return this;
    }
    /// <exclude/>
    public Chunk GetChunk(Type t) {
	Chunk c = CheckIfChunkExists(t);
	if (c != null) return c;
	// Any constructor with no parameters qualifies, public or not; the new chunk joins the root,
	// so a writable instance saves it on Dispose.
	foreach(System.Reflection.ConstructorInfo ci in t.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
	    if (ci.GetParameters().Length == 0) {
		c = ci.Invoke(null) as Chunk;
		root.chunks.Add(c);
		return c;
	    }
	throw new ArgumentException("Type doesn't have trivial constructor.", "t");
    }
    /// <exclude/>
    public Chunk CheckIfChunkExists(Type t) {
	foreach(Chunk c in root.chunks) if (c.GetType() == t) return c;
	return null;
    }
}
class myBinder : SerializationBinder {
 public override Type BindToType(string assemblyName, string typeName) {
	// assemblyName is ignored; with throwOnError false, Type.GetType returns null when the name
	// cannot be resolved.
	Type tt = Type.GetType(typeName, false);
	// tt may be valid (type may be loaded) but still have wrong assembly
	// just be careful when reading data!
	return tt;
    }
}
}
