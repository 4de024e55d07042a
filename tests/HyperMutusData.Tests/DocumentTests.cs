/*
 * Checks the intro document model through its public calls: opening 3.0 and 2.21 files, saving as
 * .mtu and .mtq, adding songs from tagged MP3 files, keeping question numbers in order, removing
 * songs and questions, scoring players from logs, and writing text lists. Most tests open the
 * shared Mtu30 sample, which has two songs, three intro questions, one player and a log holding
 * one order. Expected paths are built from files.Folder, because every sample is written there and
 * song paths are resolved against it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace HyperMutus.Data.Tests
{
	/// <summary>
	/// One test a job of the document model, through its own public calls.
	/// </summary>
	public class DocumentTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance of the class for each test, so each test gets its own
		/// temporary folder, which Dispose deletes afterwards.
		/// </summary>
		readonly TestFiles files = new TestFiles();

		public void Dispose()
		{
			files.Dispose();
		}

		[Fact]
		public void OpensVersion30MtuFile()
		{
			var document = files.Open("set.mtu", TestFiles.Mtu30);

			// Mtu30 has no path attribute on songs, so the test expects the root to be the folder
			// of the opened file, with each relative file_name joined onto it.
			Assert.Equal(files.Folder, document.SongsRoot);
			Assert.Equal(new[] { Path.Combine(files.Folder, "one.mp3"), Path.Combine(files.Folder, "sub/two.mp3") },
				document.Songs.Select(s => s.FileName));
			// Only song 2 carries sabi_pos in the sample, and its value 30.5 is expected back as a
			// decimal.
			Assert.Equal(30.5M, document.GetSong(2).SabiPos);
			Assert.Equal(new[] { "A", "B" }, document.QuestionCategories);
			// Category A holds questions 1 and 2, numbered 1 and 2, while question 3 sits in B
			// with no number.
			Assert.Equal(new[] { 1, 2 }, document.SelectNumberedQuestionsIn("A").Select(q => q.ID));
			var intro = document.IntroQuestions.Single(q => q.ID == 2);
			Assert.Equal(1.5M, intro.PlayPos);
			Assert.Equal(4M, intro.StopPos);
			// Song is found through song_id, which is 2 here.
			Assert.Equal("Song Two", intro.Song.Title);
			Assert.Equal("Taro", document.Players.Single().Name);
			// The top-level interval log comes first, then the ○ log from inside the order, in
			// document order.
			Assert.Equal(new[] { "interval", "○" }, document.Logs.Select(l => l.Code));
			Assert.Equal("Set1", document.Memos.Single().Value);
			// The one order in the sample, for question 1, is expected to give question number 1,
			// and that question is the only one counted as used.
			Assert.Equal(1, document.CurrentQuestionNo);
			Assert.Equal(new[] { 1 }, document.UsedQuestions.Select(q => q.ID));
		}

		[Fact]
		public void OpensMtqFileWithoutPlayersOrLogs()
		{
			// An .mtq sample with only songs and questions opens, and players and orders come back
			// empty.
			var document = files.Open("set.mtq", @"<mutus version=""3.0"">
	<songs><song id=""1""><title>T</title><artist>A</artist><file_name>one.mp3</file_name></song></songs>
	<questions><intro id=""1"" song_id=""1"" category=""C"" no=""1""><answer>T</answer></intro></questions>
</mutus>");

			Assert.Equal("T", document.IntroQuestions.Single().Song.Title);
			Assert.Empty(document.Players);
			Assert.Empty(document.Orders);
		}

		[Fact]
		public void OpensVersion221FileIntoIntroDocument()
		{
			// In 2.21 the songs sit inside category elements under an absolute current_directory,
			// and their attributes are spelled sabipos, playpos, stoppos and filename.
			var document = files.Open("old.mtu", @"<mutus version=""2.21"">
	<songs current_directory=""" + files.Folder + @""">
		<category name=""Rock"">
			<song id=""1"" sabipos=""12.5"" playpos=""2"" stoppos=""9"" no=""1""><title>R1</title><artist>X</artist><filename>r1.mp3</filename></song>
			<song id=""2"" sabipos=""0"" no=""practice""><title>R2</title><artist>Y</artist><filename>r2.mp3</filename></song>
		</category>
		<category name=""default"">
			<song id=""3"" sabipos=""0""><title>D1</title><artist>Z</artist><filename>d1.mp3</filename></song>
		</category>
	</songs>
</mutus>");

			Assert.True(document.Converted);
			Assert.Equal(Path.Combine(files.Folder, "r1.mp3"), document.GetSong(1).FileName);
			Assert.Equal(12.5M, document.GetSong(1).SabiPos);
			// Questions are keyed by SongID because the conversion is expected to give each song
			// exactly one intro question; ToDictionary would throw on a second one.
			var questions = document.IntroQuestions.ToDictionary(q => q.SongID);
			Assert.Equal("Rock", questions[1].Category);
			Assert.Equal(1, questions[1].No);
			Assert.Equal(2M, questions[1].PlayPos);
			Assert.Equal(9M, questions[1].StopPos);
			// A no value of practice gives no number at all.
			Assert.Null(questions[2].No);
			// The category named default becomes no category, yet its only song is still numbered
			// 1.
			Assert.Null(questions[3].Category);
			Assert.Equal(1, questions[3].No);
		}

		[Fact]
		public void SavesMtuAndMtqAndOpensThemAgain()
		{
			var document = files.Open("set.mtu", TestFiles.Mtu30);

			string mtu = Path.Combine(files.Folder, "saved.mtu");
			Assert.True(document.SaveAs(mtu));
			// The file is saved beside the songs, so no path attribute is written, and file names
			// stay relative, as sub/two.mp3 shows.
			var songs = XDocument.Load(mtu).Root.Element("songs");
			Assert.Null(songs.Attribute("path"));
			Assert.Equal(new[] { "one.mp3", "sub/two.mp3" }, songs.Elements("song").Select(s => (string)s.Element("file_name")));
			var reopened = new MutusIntroDocument();
			Assert.True(reopened.Open(mtu));
			Assert.Equal(document.Songs.Select(s => s.FileName), reopened.Songs.Select(s => s.FileName));
			Assert.Equal("Taro", reopened.Players.Single().Name);

			string mtq = Path.Combine(files.Folder, "saved.mtq");
			// Without a ConfirmMethod, saving as .mtq is refused and no file is written; once the
			// confirmation answers true, the save goes ahead.
			Assert.False(document.SaveAs(mtq));
			Assert.False(File.Exists(mtq));
			document.ConfirmMethod = message => true;
			Assert.True(document.SaveAs(mtq));
			Assert.True(reopened.Open(mtq));
			// Reopened as .mtq, the file has no players but keeps all three questions and the
			// relative song paths.
			Assert.Empty(reopened.Players);
			Assert.Equal(3, reopened.Questions.Count());
			Assert.Equal(Path.Combine(files.Folder, "sub/two.mp3"), reopened.GetSong(2).FileName);
		}

		[Fact]
		public void AddsSongFromTaggedMp3OnlyOnce()
		{
			// WriteMp3 makes an untagged file, and SaveInformation writes this song's tags into
			// it, returning 0 here.
			string path = files.WriteMp3("tagged.mp3");
			var tagged = new Song { FileName = path, Title = "タイトル", Artist = "歌手", SabiPos = 42.25M };
			Assert.Equal(0, tagged.SaveInformation());
			var document = new MutusIntroDocument();

			int? id = document.AddSong(path);

			var song = document.GetSong(id.Value);
			Assert.Equal("タイトル", song.Title);
			Assert.Equal("歌手", song.Artist);
			Assert.Equal(42.25M, song.SabiPos);
			// Adding the same path a second time returns null and adds no song.
			Assert.Null(document.AddSong(path));
			Assert.Single(document.Songs);
		}

		[Fact]
		public void NumberingShiftsOtherQuestionsOfTheCategory()
		{
			var document = files.Open("set.mtu", TestFiles.Mtu30);
			var added = document.AddIntroQuestion(document.GetSong(1));
			added.Category = "A";
			// Reads the numbers of questions 1 and 2 and of the added one, with 0 standing for no
			// number.
			Func<int[]> numbers = () => new[] { 1, 2, added.ID }.Select(id => document.GetQuestion(id).No ?? 0).ToArray();

			// Putting the new question at 1 pushes the existing 1 and 2 down to 2 and 3.
			added.No = 1;
			Assert.Equal(new[] { 2, 3, 1 }, numbers());
			// Moving it to 3 pulls the other two back up to 1 and 2.
			added.No = 3;
			Assert.Equal(new[] { 1, 2, 3 }, numbers());
			// Giving question 2 the number 1 moves question 1 from 1 to 2, and the added question
			// stays at 3.
			document.GetQuestion(2).No = 1;
			Assert.Equal(new[] { 2, 1, 3 }, numbers());
			// Clearing question 1, which held 2, closes the gap: question 2 stays at 1 and the
			// added question goes from 3 to 2.
			document.GetQuestion(1).No = null;
			Assert.Equal(new[] { 0, 1, 2 }, numbers());
			// Moving question 2 to B takes away its number in A, so the added question goes from 2
			// to 1.
			document.GetQuestion(2).Category = "B";
			Assert.Equal(new[] { 0, 0, 1 }, numbers());
			Assert.Equal("B", document.GetQuestion(2).Category);
		}

		[Fact]
		public void RemovesQuestionsAndSongsWithTheirQuestions()
		{
			var document = files.Open("set.mtu", TestFiles.Mtu30);

			// Removing question 1 moves question 2 up from 2 to 1.
			document.RemoveQuestion(1);
			Assert.Equal(1, document.GetQuestion(2).No);
			Assert.Equal(new[] { 2, 3 }, document.Questions.Select(q => q.ID));

			// Song 1 has a question again, so removing it needs confirmation, and with no
			// ConfirmMethod the removal is refused.
			document.AddIntroQuestion(document.GetSong(1));
			Assert.False(document.RemoveSong(document.GetSong(1)));
			Assert.Equal(2, document.Songs.Count());
			document.ConfirmMethod = message => true;
			// Once confirmed, song 1 and the question just added for it are gone, and questions 2
			// and 3 of song 2 remain.
			Assert.True(document.RemoveSong(document.GetSong(1)));
			Assert.Equal(new[] { 2 }, document.Songs.Select(s => s.ID));
			Assert.Equal(new[] { 2, 3 }, document.Questions.Select(q => q.ID));
		}

		[Fact]
		public void PlayersAndLogsGiveMaruBatsuAndScore()
		{
			var document = new MutusIntroDocument();
			var taro = document.AddPlayer("Taro");
			var hanako = document.AddPlayer("Hanako");

			// This log comes before AddOrder, so it is left out of the current order, while the
			// three logs after it belong to order 5.
			document.AddLog(taro.ID, "○", 10);
			document.AddOrder(5);
			document.AddMemo("setname", "Set1");
			document.AddLog(taro.ID, "×", -3);
			document.AddLog(hanako.ID, "○", 10);
			document.AddLog(hanako.ID, "seed", 99);

			Assert.Equal(1, document.CurrentQuestionNo);
			Assert.Equal(5, document.CurrentOrder.QuestionID);
			Assert.Equal(new[] { "×", "○", "seed" }, document.CurrentOrder.Logs.Select(l => l.Code));
			Assert.Equal("Set1", document.Memos.Single().Value);
			// Taro's ○ worth 10 and × worth -3 give one maru, one batsu and a score of 7; Hanako's
			// seed log, worth 99, counts toward none of the three.
			Assert.Equal((1, 1, 7M), (taro.Maru, taro.Batsu, taro.Score));
			Assert.Equal((1, 0, 10M), (hanako.Maru, hanako.Batsu, hanako.Score));
		}

		[Fact]
		public void OutputsSongsAndQuestionsLists()
		{
			var document = files.Open("set.mtu", TestFiles.Mtu30);

			// Songs come out as title, tab, artist; questions as number, dot and
			// [intro]title／artist, with -- for question 3, which has no number.
			Assert.Equal("Song One\tArtist One\nSong Two\tArtist Two\n", Output(document.OutputSongsList));
			Assert.Equal("1. [intro]Song One／Artist One\n2. [intro]Song Two／Artist Two\n--. [intro]Song Two／Artist Two\n",
				Output(document.OutputQuestionsList));
		}

		/// <summary>
		/// Reads back from a copy made by ToArray, which MemoryStream allows even after the output
		/// call closes it, and turns platform newlines into \n so the expected strings hold on any
		/// platform.
		/// </summary>
		static string Output(Action<Stream> output)
		{
			var stream = new MemoryStream();
			output(stream);
			using (var reader = new StreamReader(new MemoryStream(stream.ToArray())))
			{
				return reader.ReadToEnd().Replace(Environment.NewLine, "\n");
			}
		}
	}
}
