/*
 * Checks the branches that opening, saving, adding and removing take: malformed and
 * unknown-version files, saving away from the songs folder, untagged MP3 files, and each answer to
 * the collective confirmation.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Branetor.Wpf.Document;
using Xunit;

namespace HyperMutus.Data.Tests
{
	/// <summary>
	/// The branches and error paths that opening, saving, adding and removing rest on.
	/// </summary>
	public class RuleTests : IDisposable
	{
		readonly TestFiles files = new TestFiles();

		public void Dispose()
		{
			files.Dispose();
		}

		[Fact]
		public void OpeningMalformedOrUnknownVersionFile()
		{
			var document = new MutusIntroDocument();
			// Truncated XML throws DocumentFormatException.
			Assert.Throws<DocumentFormatException>(() => document.Open(files.Write("broken.mtu", "<mutus version=\"3.0\"><songs>")));

			// Version 9.9 is refused without a ConfirmMethod, leaving FileName null; with the
			// confirmation it opens as Converted.
			string future = files.Write("future.mtu", TestFiles.Mtu30.Replace("version=\"3.0\"", "version=\"9.9\""));
			Assert.False(document.Open(future));
			Assert.Null(document.FileName);
			document.ConfirmMethod = message => true;
			Assert.True(document.Open(future));
			Assert.True(document.Converted);
			Assert.Equal(2, document.Songs.Count());
		}

		[Fact]
		public void SavingElsewhereKeepsAbsoluteSongsRoot()
		{
			var document = files.Open("set.mtu", TestFiles.Mtu30);
			// This folder lies outside files.Folder, so the finally block deletes it.
			string other = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mutus-" + Guid.NewGuid())).FullName;
			try
			{
				string saved = Path.Combine(other, "saved.mtu");
				Assert.True(document.SaveAs(saved));
				// Saved away from the songs, the absolute root goes into the path attribute.
				Assert.Equal(files.Folder, (string)XDocument.Load(saved).Root.Element("songs").Attribute("path"));
				var reopened = new MutusIntroDocument();
				Assert.True(reopened.Open(saved));
				Assert.Equal(Path.Combine(files.Folder, "one.mp3"), reopened.GetSong(1).FileName);
			}
			finally
			{
				Directory.Delete(other, true);
			}
		}

		[Fact]
		public void SongWithoutTagsGetsEmptyInformation()
		{
			var document = new MutusIntroDocument();
			var song = document.GetSong(document.AddSong(files.WriteMp3("plain.mp3")).Value);
			Assert.Equal((string.Empty, string.Empty, 0M), (song.Title, song.Artist, song.SabiPos));
		}

		[Fact]
		public void RemovingSongsFollowsCollectiveAnswers()
		{
			var document = files.Open("set.mtu", TestFiles.Mtu30);
			// With no ConfirmCollectivelyMethod set, nothing is removed.
			document.RemoveSongs(1, 2);
			Assert.Equal(2, document.Songs.Count());

			document.ConfirmCollectivelyMethod = message => ConfirmCollectivelyAnswer.No;
			document.RemoveSongs(1, 2);
			Assert.Equal(3, document.Questions.Count());

			int asked = 0;
			// YesToAll is asked once and removes both songs and every question.
			document.ConfirmCollectivelyMethod = message => { asked++; return ConfirmCollectivelyAnswer.YesToAll; };
			document.RemoveSongs(1, 2);
			Assert.Equal(1, asked);
			Assert.Empty(document.Songs);
			Assert.Empty(document.Questions);
		}
	}
}
