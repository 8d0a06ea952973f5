/*
 * Tests the engine's building blocks one at a time: registry storage driven by the SaveInRegistry
 * and RegistryPath attributes, the chunked save file, Layout's text form and equality,
 * InitPriority ordering, and the bool and on/off commands. The types declared before the test
 * class are fixtures that the tests pass to these APIs. The registry and save-file tests write
 * real keys under the current user and real files in the temp folder. The on/off test changes the
 * shared Globals extension lists and undoes its changes in a finally block.
 */
using System;
using System.IO;
using eldanix;
using Microsoft.Win32;
using SmartHelp3;
using Xunit;

namespace SmartHelp3.Tests
{
	public enum Side { Left, Right }

	public class StoredSettings
	{
		/// <summary>
		/// There is one marked field for each kind the round trip checks: int, string, string
		/// array, enum and bool.
		/// </summary>
		[SaveInRegistry] public int count = 1;
		[SaveInRegistry] public string name = "a";
		[SaveInRegistry] public string[] list = new string[0];
		[SaveInRegistry] public Side side = Side.Left;
		[SaveInRegistry] public bool flag = false;
		/// <summary>
		/// This field is not marked, so the restore test expects it to keep its initializer value.
		/// </summary>
		public int not_stored = 1;
	}

	/// <summary>
	/// With true, the stored key includes the class's namespace; the test below expects
	/// SmartHelp3\Tests\FullPathSettings under the current user.
	/// </summary>
	[RegistryPath(RegistryHive.CurrentUser, true)]
	public class FullPathSettings { [SaveInRegistry] public int count = 1; }

	/// <summary>
	/// This is a chunk type for the save file test; its default text tells a newly created chunk
	/// apart from one read back.
	/// </summary>
	[Serializable] public class NotesChunk : Chunk { public string text = "empty"; }

	public class RulesExtension : SmartHelpExtension { }
	/// <summary>
	/// AfterExtension is placed after RulesExtension, and BetweenExtension before AfterExtension,
	/// so one relative priority is defined against another.
	/// </summary>
	[InitPriority(InitPriorityAttribute.RELATIVE.AFTER, typeof(RulesExtension))] public class AfterExtension : SmartHelpExtension { }
	[InitPriority(InitPriorityAttribute.RELATIVE.BEFORE, typeof(AfterExtension))] public class BetweenExtension : SmartHelpExtension { }

	public class EngineRulesTests
	{
		[Fact]
		public void RegistryStore_RestoresEverySaveInRegistryFieldAndNothingElse()
		{
			StoredSettings s = new StoredSettings();
			// Every field gets a non-default value, not_stored included, so the restore can tell
			// stored fields from fields left at their initializers.
			s.count = 7; s.name = "text"; s.list = new string[] { "x", "y" }; s.side = Side.Right; s.flag = true; s.not_stored = 9;
			RegistryStore.Store(s);

			// A fresh instance starts from the initializers, so each assertion shows whether
			// Restore overwrote that field.
			StoredSettings r = new StoredSettings();
			RegistryStore.Restore(r);
			Assert.Equal(7, r.count);
			Assert.Equal("text", r.name);
			Assert.Equal(new string[] { "x", "y" }, r.list);
			Assert.Equal(Side.Right, r.side);
			Assert.True(r.flag);
			// 9 was stored, but 1 comes back, so the unmarked field was skipped.
			Assert.Equal(1, r.not_stored);
		}

		[Fact]
		public void RegistryStore_AFullPathTakesTheNamespaceWhenAsked()
		{
			RegistryStore.Store(new FullPathSettings());
			using(RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SmartHelp3\Tests\FullPathSettings"))
				Assert.NotNull(key);
			// Removes the whole tree that the store created, so that later runs start without it.
			Registry.CurrentUser.DeleteSubKeyTree("SmartHelp3");
		}

		[Fact]
		public void SaveFile_KeepsOneChunkPerTypeAcrossOpenings()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".SmartHelp");
			// GetChunk hands back a chunk for a type the new file lacks, and disposing this
			// instance writes it, as the reopened read shows.
			using(SaveFile f = new SaveFile(path))
				((NotesChunk)f.GetChunk(typeof(NotesChunk))).text = "kept";
			using(SaveFile f = new SaveFile(path, true))
				Assert.Equal("kept", ((NotesChunk)f.GetChunk(typeof(NotesChunk))).text);

			NotesChunk replacement = new NotesChunk();
			replacement.text = "replaced";
			// Adding a chunk whose type is already present replaces the old one; the next block
			// finds only the new text.
			using(SaveFile f = new SaveFile(path))
				f.AddChunk(replacement);
			using(SaveFile f = new SaveFile(path, true))
			{
				Assert.Equal("replaced", ((NotesChunk)f.GetChunk(typeof(NotesChunk))).text);
				// Only the concrete NotesChunk was stored, so a lookup by the base type finds
				// nothing: lookups match the exact type.
				Assert.Null(f.CheckIfChunkExists(typeof(Chunk)));
			}

			// One never disposed is finalized on the finalizer thread, which holds none of its
			// locks, so it writes nothing.
			string dropped = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".SmartHelp");
			System.Threading.Thread thread = new System.Threading.Thread(() => new SaveFile(dropped));
			thread.Start();
			thread.Join();
			// Forces a collection and waits for the finalizers, so the file check runs after any
			// write the finalizer could make.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.False(File.Exists(dropped));
		}

		[Fact]
		public void Layout_EncodesPathsAndComparesByTextElsePosition()
		{
			Layout l = new Layout();
			// Level 0 is at position 3 and its text has spaces, '+' and a non-ASCII letter; level
			// 1 is at position 0 with empty text.
			l.NewLevel(); l.SetPos(3); l.last.second = "Visual C++ Ŧ";
			l.NewLevel(); l.SetPos(0); l.last.second = "";
			string text = l.ToString();

			Layout back = new Layout(text);
			Assert.Equal(2, back.levels);
			Assert.Equal("Visual C++ Ŧ", back[0].second);
			Assert.Equal(3, back[0].first);
			// Encoding the parsed layout again gives the same string, so parsing and encoding
			// invert each other for this input.
			Assert.Equal(text, back.ToString());

			back[0].first = 5;          // same text elsewhere: still the same item
			Assert.True(l.Equals(back));
			back[0].first = 3; back[0].second = "";     // text on one side only: the position decides
			Assert.True(l.Equals(back));
			// The layouts differ only in level 0's text, yet they hash alike, as equal objects
			// must.
			Assert.Equal(l.GetHashCode(), back.GetHashCode());
			back[1].first = 1;          // no text: the position decides
			Assert.False(l.Equals(back));
			// An empty layout encodes to the empty string.
			Assert.Equal("", new Layout().ToString());
		}

		[Fact]
		public void InitPriority_RelativePrioritiesChainAndSortEarlierFirst()
		{
			InitPriorityAttribute typical = InitPriorityAttribute.GetMe(typeof(RulesExtension));
			InitPriorityAttribute after = InitPriorityAttribute.GetMe(typeof(AfterExtension));
			InitPriorityAttribute between = InitPriorityAttribute.GetMe(typeof(BetweenExtension));
			// A type without the attribute gets the shared default instance itself.
			Assert.Same(InitPriorityAttribute.@default, typical);
			// The test expects 128 for AFTER a type that has the default priority.
			Assert.Equal(128, after.priority);
			// BEFORE AfterExtension compares equal to the default that AfterExtension follows.
			Assert.Equal(0, typical.CompareTo(between));
			// A result below zero means the first sorts earlier.
			Assert.True(between.CompareTo(after) < 0);
			Assert.True(new InitPriorityAttribute(InitPriorityAttribute.FIRST).CompareTo(new InitPriorityAttribute(InitPriorityAttribute.LOW)) < 0);
			// The constructor rejects a type that is not an extension.
			Assert.Throws<ArgumentException>(() => new InitPriorityAttribute(InitPriorityAttribute.RELATIVE.AFTER, typeof(string)));
		}

		[Fact]
		public void BoolCommand_TogglesAndLatches_OnOffCommandFollowsTheExtension()
		{
			RulesExtension ext = new RulesExtension();
			// The last argument starts the command checked, which the first query reports as
			// latched.
			SHBoolCommand b = new SHBoolCommand("SHTestBool", null, "test", true);
			b.parent = ext;
			object none = null;
			// Masks the status down to the latched bit; a nonzero result means the command shows
			// as checked.
			Assert.NotEqual((EnvDTE.vsCommandStatus)0, b.query(b) & EnvDTE.vsCommandStatus.vsCommandStatusLatched);
			// Executing toggles the flag; the ref argument only needs a variable, so it is passed
			// null.
			b.execute(b, null, ref none);
			Assert.False(b.@checked);
			Assert.Equal((EnvDTE.vsCommandStatus)0, b.query(b) & EnvDTE.vsCommandStatus.vsCommandStatusLatched);

			SHOnOffCommand onoff = new SHOnOffCommand("SHTestOnOff", null, "test");
			onoff.parent = ext;
			// Registers the extension as active, so the on/off command has something to turn off.
			lock(Globals.extensions) Globals.extensions.Add(ext);
			try
			{
				Assert.True(onoff.@checked);
				// Turning it off moves the extension from the active list to the inactive list.
				onoff.execute(onoff, null, ref none);
				Assert.DoesNotContain(ext, Globals.extensions.ToArray());
				Assert.Contains(ext, Globals.inactive_extensions.ToArray());
				Assert.Equal((EnvDTE.vsCommandStatus)0, onoff.query(onoff) & EnvDTE.vsCommandStatus.vsCommandStatusLatched);
				onoff.execute(onoff, null, ref none);
				Assert.Contains(ext, Globals.extensions.ToArray());
			}
			finally
			{
				// Removing it from both lists undoes the registration, whichever list a failing
				// assertion left it in.
				Globals.extensions.Remove(ext);
				Globals.inactive_extensions.Remove(ext);
			}
		}
	}
}
