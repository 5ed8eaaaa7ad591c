// Plain slips in the rules the jobs rest on, each shown through the job that meets it: the test fails while the slip is in the code.
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class SlipTests : GameTest
	{
		[Fact]
		public void AStrikeBreaksTheBouldersBeforeTheForestsPoolOnlyWithinItsReach()
		{
			IntoStory();
			ThroughTheDoor();	// to the forest
			WalkTo(-32, 6);	// the two boulders a step beyond the strike's reach (1.5 m)
			GameObject b1 = GameObject.Find("boulder1"), b2 = GameObject.Find("boulder2");
			Do("wait 1", "press F");
			Assert.True(Until(() => ((IxleniaAttack)Player.GetComponent(typeof(IxleniaAttack))).IsWeaponMounted(), 8));	// drawn
			Do("press Alpha1", "wait 3");	// the action bar's first strike
			Assert.True(b1 && b2);
			WalkTo(-33, 7);	// at the first
			for (int i = 0; i < 4 && b1; i++) { Do("press Alpha1"); Until(() => !b1, 3); }
			Assert.False(b1);
			Assert.True(b2);
		}
	}
}
