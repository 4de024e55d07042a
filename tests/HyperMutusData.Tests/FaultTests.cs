/*
 * Checks cases that the document model must get right on valid input: upper-case extensions,
 * moving the songs root, removing songs a second time and reversing that, dropping unknown
 * elements on reopening, questions whose song is missing, folders sharing a name prefix, duplicate
 * ids, and players kept in a hash set. Each test owns a TestFiles folder that Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Branetor.Wpf.Document;
using Xunit;

namespace HyperMutus.Data.Tests
{
	/// <summary>
	/// Faults of the document model that gave wrong results on good input.
	/// </summary>
	public class FaultTests : IDisposable
	{
		readonly TestFiles files = new TestFiles();

		public void Dispose()
		{
			files.Dispose();
		}

		[Fact]
		public void SongPathsFollowUpperCaseExtensionAndNewRoot()
		{
			// The upper-case .MP3 extension must not stop the tags being read when the file is
			// added.
			string path = files.WriteMp3("LOUD.MP3");
			new Song { FileName = path, Title = "Loud", Artist = "Band", SabiPos = 3M }.SaveInformation();
			var document = files.Open("set.mtu", TestFiles.Mtu30);

			var song = document.GetSong(document.AddSong(path).Value);
			Assert.Equal(("Loud", "Band", 3M), (song.Title, song.Artist, song.SabiPos));

			string newRoot = Path.Combine(files.Folder, "moved");
			// Every song under the old root keeps its relative part under the new one, including
			// LOUD.MP3, which was added from outside the sample.
			document.ChangeSongPath(newRoot);
			Assert.Equal(newRoot, document.SongsRoot);
			Assert.Equal(Path.Combine(newRoot, "sub/two.mp3"), document.GetSong(2).FileName);
			Assert.Equal(Path.Combine(newRoot, "LOUD.MP3"), song.FileName);
		}

		[Fact]
		public void RemovingSongRemovesAllItsQuestionsAlsoWhenDoneAgainAndUndoneRestoresTheSong()
		{
			var document = files.Open("set.mtu", TestFiles.Mtu30);
			// Both confirmations answer yes, so no removal stops to ask.
			document.ConfirmMethod = message => true;
			document.ConfirmCollectivelyMethod = message => ConfirmCollectivelyAnswer.Yes;

			// Song 2 owns questions 2 and 3, so both go with it, leaving question 1.
			Assert.True(document.RemoveSong(document.GetSong(2)));
			Assert.Equal(new[] { 1 }, document.Questions.Select(q => q.ID));

			// The removal is built by hand on the remaining song, keyed by id 1; Do takes away the
			// song and question 1, while Reverse brings back only the song.
			var cache = new RemoveSongsOperationCache(document, new Dictionary<int, XElement> { { 1, document.Document.Root.Element("songs").Element("song") } });
			cache.Do();
			Assert.Empty(document.Songs);
			Assert.Empty(document.Questions);

			cache.Reverse();
			Assert.Equal(new[] { 1 }, document.Songs.Select(s => s.ID));
			Assert.Empty(document.Questions);
		}

		[Fact]
		public void OpensUpperCaseMtqAndOldSongWithoutSabiposAndDropsAllUnknownElements()
		{
			// An upper-case .MTQ whose song has neither artist nor sabi_pos still opens.
			var document = files.Open("SET.MTQ", @"<mutus version=""3.0"">
	<songs><song id=""1""><title>T</title><file_name>one.mp3</file_name></song></songs>
	<questions />
</mutus>");
			Assert.Equal("T", document.GetSong(1).Title);

			// Opening another file must discard these added elements, leaving only the four known
			// sections of Mtu30, in the order questions, songs, players, logs.
			document.Document.Root.Add(new XElement("unknown1"), new XElement("unknown2"));
			Assert.True(document.Open(files.Write("set.mtu", TestFiles.Mtu30)));
			Assert.Equal(new[] { "questions", "songs", "players", "logs" },
				document.Document.Root.Elements().Select(e => e.Name.LocalName));

			// A plain MutusDocument also converts 2.21: filename is joined to current_directory,
			// and a missing sabipos reads as 0.
			var plain = new MutusDocument();
			Assert.True(plain.Open(files.Write("old.mtu", @"<mutus version=""2.21"">
	<songs current_directory=""" + files.Folder + @""">
		<category name=""default""><song id=""1""><title>Old</title><filename>old.mp3</filename></song></category>
	</songs>
</mutus>")));
			Assert.Equal(Path.Combine(files.Folder, "old.mp3"), plain.GetSong(1).FileName);
			Assert.Equal(0M, plain.GetSong(1).SabiPos);
		}

		[Fact]
		public void IntroQuestionWithMissingSongShowsQuestionMarks()
		{
			// Question 3 is pointed at song 9, which does not exist.
			var document = files.Open("set.mtu", TestFiles.Mtu30.Replace(@"id=""3"" song_id=""2""", @"id=""3"" song_id=""9"""));

			var question = document.IntroQuestions.Single(q => q.ID == 3);
			Assert.Null(question.Song);
			// Four question marks stand in for the title and artist of the missing song.
			Assert.Equal("[intro]????", question.ToString());
		}

		[Fact]
		public void SongsAndSongsRootBesideAFolderOfTheSamePrefixKeepTheirPaths()
		{
			var document = files.Open("set.mtu", TestFiles.Mtu30);
			// m2 shares the prefix m with the new root, so the song must be kept as its absolute
			// path and not as a path relative to m.
			string sibling = Path.Combine(files.Folder, "m2", "x.wav");
			int id = document.AddSong(sibling).Value;
			document.SongsRoot = Path.Combine(files.Folder, "m");

			string saved = Path.Combine(files.Folder, "saved.mtu");
			Assert.True(document.SaveAs(saved));
			var reopened = new MutusIntroDocument();
			Assert.True(reopened.Open(saved));
			Assert.Equal(sibling, reopened.GetSong(id).FileName);

			// The root d2 and the save folder d also share a prefix, and the root is expected back
			// as the absolute d2 path.
			document.SongsRoot = Path.Combine(files.Folder, "d2");
			saved = Path.Combine(Directory.CreateDirectory(Path.Combine(files.Folder, "d")).FullName, "saved.mtu");
			Assert.True(document.SaveAs(saved));
			Assert.True(reopened.Open(saved));
			Assert.Equal(Path.Combine(files.Folder, "d2"), reopened.SongsRoot);

			document.SongsRoot = Path.Combine(files.Folder, "m");
			// Moving the root from m to n leaves the song in m2 where it is.
			document.ChangeSongPath(Path.Combine(files.Folder, "n"));
			Assert.Equal(sibling, document.GetSong(id).FileName);
		}

		[Fact]
		public void DuplicateIdsAreRenumberedEachTimeAndRevivedLogKeepsItsId()
		{
			var document = new MutusIntroDocument();
			// Adding two elements that reuse an id in use gives each a fresh id, so three distinct
			// ids result.
			int id = document.AddSong(Song.CreateElement()).Value;
			document.AddSong(new XElement("song", new XAttribute("id", id)));
			document.AddSong(new XElement("song", new XAttribute("id", id)));
			Assert.Equal(3, document.Songs.Select(s => s.ID).Distinct().Count());

			var logs = new XElement("logs");
			// A log that was added and then detached is revived with id 1, which is written to its
			// id attribute, and the manager then holds exactly one entry.
			var manager = new IDManager(logs, "log");
			var log = new XElement("log");
			logs.Add(log);
			log.Remove();
			manager.Revive(1);
			Assert.Equal(1, (int)log.Attribute("id"));
			Assert.Single(manager);
		}

		[Fact]
		public void RenamedOrNamelessPlayerIsFoundInAHashSet()
		{
			// Adds a nameless player with id 2; Taro, renamed after being put in the set, must
			// still be found there.
			var document = files.Open("set.mtu", TestFiles.Mtu30.Replace("</players>", @"<player id=""2"" /></players>"));
			var held = new HashSet<Player>(document.Players);

			var taro = document.Players.First();
			taro.Name = "Jiro";
			Assert.Contains(taro, held);
		}
	}
}
