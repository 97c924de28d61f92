/*
 * Switches aaSimulationAccess and aaClock between simulated and real time by setting and clearing
 * the SIM_ environment variables. All three are cleared in finally so that later tests see the
 * real clock.
 */
using System;
using ElleLix.HistClient.UI.Simulation;
using Xunit;

/// <summary>
/// Runs against the simulation stand-in, which reads the clock from SIM_TIME.
/// </summary>
public class SimulationTests
{
    [Fact]
    public void TheClockIsSimulatedWhileSimTimeIsSet()
    {
        try
        {
            Environment.SetEnvironmentVariable("SIM_TIME", "1736942400");
            Environment.SetEnvironmentVariable("SIM_RESET", "2");
            Environment.SetEnvironmentVariable("SIM_SNAPSHOT_REQUEST", "5");
            Assert.True(aaSimulationAccess.SimulationCapable);
            Assert.True(aaSimulationAccess.IsSimTime);
            // The test expects this SIM_TIME value to read as 12:00 UTC, with the local Now five
            // hours earlier.
            Assert.Equal(new DateTime(2025, 1, 15, 12, 0, 0), aaClock.UtcNow);
            Assert.Equal(new DateTime(2025, 1, 15, 7, 0, 0), aaClock.Now);
            Assert.Equal(2, aaSimulationAccess.GetSimResetFlag);
            Assert.Equal(5, aaSimulationAccess.GetSnapshotRequest);

            Environment.SetEnvironmentVariable("SIM_TIME", null);
            // IsSimTime turns false as soon as the variable is cleared, so the variable is read
            // again on each access.
            Assert.False(aaSimulationAccess.IsSimTime);
            // The real clock is compared within a minute to allow for the time the test takes.
            Assert.True(Math.Abs((aaClock.UtcNow - DateTime.UtcNow).TotalMinutes) < 1);
            Assert.True(Math.Abs((aaClock.Now - DateTime.Now).TotalMinutes) < 1);
        }
        finally
        {
            Environment.SetEnvironmentVariable("SIM_TIME", null);
            Environment.SetEnvironmentVariable("SIM_RESET", null);
            Environment.SetEnvironmentVariable("SIM_SNAPSHOT_REQUEST", null);
        }
    }
}
