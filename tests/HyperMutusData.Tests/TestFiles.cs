using System;
using System.IO;
using System.Text;
using Xunit;

namespace HyperMutus.Data.Tests
{
	/// <summary>
	/// A temporary folder for one test, with the documents and MP3 files that the test writes.
	/// </summary>
	public sealed class TestFiles : IDisposable
	{
		public readonly string Folder = Directory.CreateTempSubdirectory("mutus").FullName;

		public const string Mtu30 = @"<mutus version=""3.0"">
	<questions>
		<intro id=""1"" song_id=""1"" category=""A"" no=""1""><answer>Song One</answer></intro>
		<intro id=""2"" song_id=""2"" category=""A"" no=""2"" play_pos=""1.5"" stop_pos=""4""><answer>Song Two</answer></intro>
		<intro id=""3"" song_id=""2"" category=""B""><answer>Song Two</answer></intro>
	</questions>
	<songs>
		<song id=""1""><title>Song One</title><artist>Artist One</artist><file_name>one.mp3</file_name></song>
		<song id=""2"" sabi_pos=""30.5""><title>Song Two</title><artist>Artist Two</artist><file_name>sub/two.mp3</file_name></song>
	</songs>
	<players><player id=""1"" key=""a""><name>Taro</name></player></players>
	<logs>
		<log code=""interval"" value=""5"" />
		<order id=""1"" question_id=""1""><memo code=""setname"" value=""Set1"" /><log player_id=""1"" code=""○"" value=""10"" /></order>
	</logs>
</mutus>";

		public string Write(string name, string content)
		{
			string path = Path.Combine(Folder, name);
			File.WriteAllText(path, content, Encoding.UTF8);
			return path;
		}

		/// <summary>
		/// Opens a new intro document on the file, written with the given content.
		/// </summary>
		public MutusIntroDocument Open(string name, string content)
		{
			var document = new MutusIntroDocument();
			Assert.True(document.Open(Write(name, content)));
			return document;
		}

		/// <summary>
		/// Writes an MP3 file of silent MPEG-1 Layer III frames (128 kbit/s, 44.1 kHz), without tags.
		/// </summary>
		public string WriteMp3(string name)
		{
			var frame = new byte[417];
			frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x00;
			string path = Path.Combine(Folder, name);
			using (var stream = File.Create(path))
			{
				for (int i = 0; i < 20; i++) stream.Write(frame, 0, frame.Length);
			}
			return path;
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}
	}
}
