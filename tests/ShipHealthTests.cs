using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ShipHealthTests
{
    [Fact]
    public void ProtectionReducesDamageAndTheShipIsDestroyedOnce()
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");
        PlayerPrefs.SetInt("ProtectionLevel", 3);
        PlayerPrefs.Save();
        ShipHealth ship = new GameObject("Ship").AddComponent<ShipHealth>();
        int destroyed = 0;
        ship.OnShipDestroyed += () => destroyed++;
        Engine.Frame();

        ship.DamageShip(15f);
        Assert.Equal(89.5f, ship.currentHealth, 3);

        for (int i = 0; i < 10; i++)
            ship.DamageShip(15f);

        Assert.True(ship.IsGameOver);
        Assert.Equal(0f, ship.currentHealth);
        Assert.Equal(1, destroyed);
    }
}
