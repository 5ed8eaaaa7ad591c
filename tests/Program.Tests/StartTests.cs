using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class StartTests : GameTest
	{
		[Fact]
		public void PatcherFindsNoPatchAndPlayLeadsThroughInitToTheLogo()
		{
			Do("wait 6");
			Assert.True(Drawn("play"));
			Do("click play", "frames 1");
			Assert.Equal("_aInit", Application.loadedLevelName);
			Do("wait 1.2");
			Assert.Equal("_logo", Application.loadedLevelName);
		}

		[Fact]
		public void PatcherQuitEndsTheGame()
		{
			Do("wait 6", "click 960 540");
			Assert.True(Game.Ended);
			Assert.Contains("The game quit.", Output.ToString());
		}
	
		[Fact]
		public void TheIntroGoesToTheStartScreenOnAnyKey()
		{
			Do("wait 6", "click play", "wait 2");
			Assert.Equal("_logo", Application.loadedLevelName);
			Do("press Space", "frames 1");
			Assert.Equal("StartScreen", Application.loadedLevelName);
			Assert.True(Drawn("English"));
			Do("click English", "wait 0.5");
			BehindTheLicence(Game);
			Assert.True(Drawn("newIxlenia"));
			Assert.True(Drawn("title"));
		}
	}
}
