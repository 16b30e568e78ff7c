using UnityEngine;
using Xunit;

public class RaceTests
{
    [Fact]
    public void RaceStartsAfterTheCountdownWithTheCarOnItsGridSlot()
    {
        Game g = Scene.LoadSkyRace();
        Assert.Equal("countdown", g.mode);
        Vector3 start = ((Point)Game.paths.points[0]).position;
        Assert.Equal(start.x + 10f, g.player.tf.position.x, 1);
        while (g.mode != "race") Host.Frame();
        Assert.InRange(Time.time, 5f, 5.2f);
        Assert.Equal("race", (string)PhotonNetwork.room.customProperties["curMode"]);
    }
}
