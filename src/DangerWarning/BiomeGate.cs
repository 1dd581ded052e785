/*
 * Decides whether a danger warning may fire in the current biome. Allows checks the config switch,
 * then reads a biome number that CurrentBiome re-queries from the map at most every half second of
 * unscaled time and keeps in shared static state. An unknown biome (-1, set when the map is
 * missing, not initialised or the lookup throws) lets every feature through.
 */
using UnityEngine;
using Zorro.Core;

namespace DangerWarning
{
	/// <summary>受群系门控的功能。</summary>
	internal enum MapFeature
	{
		Frog,
		SporeBomb
	}

	/// <summary>
	/// 场景门控 —— 某些危险只存在于特定群系，在别处就不报。
	///
	/// 当前门控：
	///   - 青蛙只在群系 8 提醒。
	///   - 孢子只在群系 1 和 7 提醒。
	///   - 其余危险不受门控。
	///
	/// 地图信息还没加载完时认不出群系，这时一律放行。
	/// </summary>
	internal static class BiomeGate
	{
		// 群系查询结果缓存 0.5 秒，避免每次提醒都查。
		private const float QueryInterval = 0.5f;
		private const int UnknownBiome = -1;
		private const int FrogBiome = 8;
		private const int SporeBiomeA = 1;
		private const int SporeBiomeB = 7;

		/// <summary>
		/// Starting far in the past makes the first call query at once; Invalidate resets to this
		/// same value.
		/// </summary>
		private static float _nextQueryTime = -999f;
		private static int _cachedBiome = UnknownBiome;

		/// <summary>换图的瞬间调用，让缓存立刻失效，不必等下一个 0.5 秒窗口。</summary>
		public static void Invalidate() => _nextQueryTime = -999f;

		private static int CurrentBiome()
		{
			float now = Time.unscaledTime;
			if (now < _nextQueryTime) return _cachedBiome;
			_nextQueryTime = now + QueryInterval;

			try
			{
				var map = Singleton<MapHandler>.Instance;
				_cachedBiome = map != null && MapHandler.ExistsAndInitialized
					? (int)map.GetCurrentBiome()
					: UnknownBiome;
			}
			catch
			{
				_cachedBiome = UnknownBiome;
			}
			return _cachedBiome;
		}

		/// <summary>关门控或群系未知时一律放行。</summary>
		public static bool Allows(MapFeature feature)
		{
			if (!GeneralConfig.MapCheckEnabled) return true;
			var biome = CurrentBiome();
			// This covers the -1 from an early or failed lookup, so gating never blocks before the
			// map is ready.
			if (biome < 0) return true;

			switch (feature)
			{
				case MapFeature.Frog:      return biome == FrogBiome;
				case MapFeature.SporeBomb: return biome == SporeBiomeA || biome == SporeBiomeB;
				default:                   return true;
			}
		}
	}
}
