using System.Reflection;
using UnityEngine;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    public class DayNightTests
    {

        private static object Get(object target, string field) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        /// <summary>A sky as the scene lays it out: the sun (looking down at rotation 0) under the daily and seasonal rotations, and a moon module.</summary>
        private static (DayNightCycle cycle, Light sun, Light moon, Transform daily) CreateSky()
        {
            EngineLoop.Reset();
            var sky = new GameObject("Sky");
            var daily = new GameObject("Daily").transform;
            var seasonal = new GameObject("Seasonal").transform;
            seasonal.SetParent(daily, false);
            var sun = new GameObject("Sun").AddComponent<Light>();
            sun.transform.SetParent(seasonal, false);
            sun.transform.localRotation = Quaternion.Euler(90, 0, 0);
            var moon = new GameObject("Moon").AddComponent<Light>();

            var cycle = sky.AddComponent<DayNightCycle>();
            Set(cycle, "m_dailyRotation", daily);
            Set(cycle, "m_sunSeasonalRotation", seasonal);
            Set(cycle, "m_sun", sun);
            Set(cycle, "m_sunColor", new Gradient());
            var moonModule = sky.AddComponent<MoonModule>();
            Set(moonModule, "m_moon", moon);
            Set(moonModule, "m_moonColor", new Gradient());
            Set(moonModule, "m_baseIntensity", 0.5f);
            EngineLoop.RunFrame(0.1f); // Start reads the wall clock
            return (cycle, sun, moon, daily);
        }

        [Fact]
        public void TheSunAndMoonFollowTheTimeOfDay()
        {
            var (cycle, sun, moon, daily) = CreateSky();
            const float timeOfDay = 1f / 6; // the sun 60 degrees from straight down: half its strength
            cycle.m_pause = true;
            Set(cycle, "m_timeOfDay", timeOfDay);

            EngineLoop.RunFrames(10, 0.1f); // the cycle updates one second after its start

            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, timeOfDay * 360), daily.localRotation) < 0.01f);
            Assert.Equal(0.5f * 1.5f + 1f, sun.intensity, 3);
            Assert.Equal(0.5f * 0.5f + 0.05f, moon.intensity, 3);
        }

        [Fact]
        public void TheClockRollsOverToTheNextDay()
        {
            var (cycle, _, _, _) = CreateSky();
            Set(cycle, "m_targetDayLength", 1f); // a one-minute day: one real second is 1/60 of a day
            Set(cycle, "m_timeOfDay", 0.99f);
            int day = cycle.dayNumber;

            EngineLoop.RunFrames(10, 0.1f);

            Assert.Equal(day + 1, cycle.dayNumber);
            Assert.InRange(cycle.timeOfDay, 0f, 0.02f);
            Assert.Equal(0f, (float)Get(cycle, "m_elapsedTime"), 3);
        }
    }
}
