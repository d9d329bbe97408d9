// The ability bar's buttons 6..19 reach the special abilities through the interface actions.
using System;
using Battleship.Data;
using Battleship.GameLogic.Player;
using Battleship.View;
using Xunit;

[Collection("Engine")]
public class OwnTypesTests : EngineTest
{
	[Fact]
	public void InterfaceActionsSixToNineteenAreTheSpecialAbilities()
	{
		Assert.Equal(20, Enum.GetValues(typeof(EInterfaceAction)).Length);
		for (int i = 6; i < 20; i++)
		{
			GamePlayer.EState state = PlayerLogic.InterfaceActionToState((EInterfaceAction)i);
			Assert.NotEqual(GamePlayer.EState.SingleShot, state);
			Assert.NotEqual("", PlayerLogic.StateToActionTypeId(state));
		}
	}
}
