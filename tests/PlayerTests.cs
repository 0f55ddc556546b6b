using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests
{
	[Fact]
	public void StartsAsPlayerWithoutLicence() => Sandbox.Run(() =>
	{
		Install.Start();
		Sandbox.Frames(10);
		Assert.Equal(Ba_Register.RegisterResult.PLAYER, Ba_Zentrale.registerType);
		Assert.NotNull(Object.FindSceneObjectsOfType(typeof(PlayerMenue)).FirstOrDefault());
	});
}
