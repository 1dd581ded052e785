/*
 * Places on-screen windows and lets the mouse move and resize them. WindowSlotRegistry holds
 * static placement settings that AutoPos reads; WindowLayoutStore keeps a per-index rectangle
 * cache that GetRect fills from the slot's saved position or an automatic grid spot, and that
 * ProcessInput updates while the left button is held. ProcessInput expects the rectangles GetRect
 * returned this frame, and SaveRect writes rounded values back to the slot. Every rectangle stored
 * is clamped to the screen first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandardMenu
{
	/// <summary>
	/// 窗口自动摆位用的全局参数：活跃窗口数、停靠角落、边距与间距。
	/// </summary>
	public static class WindowSlotRegistry
	{
		/// <summary>当前活跃槽数（供网格自动摆位读取）。1 = 单列，大于 1 时排成两列。</summary>
		public static int ActiveCount { get; set; } = 1;

		/// <summary>停靠角落编号：0=右下 1=右上 2=左下 3=左上。</summary>
		public static int Corner { get; set; } = 3;

		/// <summary>窗口距屏幕边缘距离，像素。</summary>
		public static float Margin { get; set; } = 16f;

		/// <summary>窗口之间垂直/水平间距，像素。</summary>
		public static float Gap { get; set; } = 8f;
	}

	/// <summary>
	/// 窗口布局存储：自动摆位、拖动与右下角拉伸，并把结果回写到槽位。
	/// </summary>
	internal sealed class WindowLayoutStore
	{
		/// <summary>
		/// Side of the square resize handle at each window's bottom-right corner, in pixels.
		/// </summary>
		private const float GripSize = 16f;
		private const float MinWidth = 120f;
		/// <summary>
		/// Lower bounds for slot sizes in GetRect and for resize drags.
		/// </summary>
		private const float MinHeight = 68f;

		/// <summary>
		/// Keyed by window index; a missing entry makes the next GetRect recompute the position.
		/// </summary>
		private readonly Dictionary<int, Rect> _rects = new Dictionary<int, Rect>();
		private bool _dragging;
		private bool _resizing;
		/// <summary>
		/// Index of the window being dragged or resized, -1 when idle; it is used as a key into
		/// _rects.
		/// </summary>
		private int _activeId = -1;
		private Vector2 _startMouse;
		private Rect _startRect;

		/// <summary>正在拖动或拉伸。</summary>
		public bool IsBusy => _dragging || _resizing;

		// ===============================================================
		// 对外辅助方法（供各 mod 使用）
		// ===============================================================

		/// <summary>重置所有窗口布局，清除已存储的矩形数据（恢复运行时默认布局）。</summary>
		public void ResetAll()
		{
			_rects.Clear();
			_dragging = false;
			_resizing = false;
			_activeId = -1;
		}

		/// <summary>使指定窗口的缓存矩形失效，使其下一帧重算。</summary>
		public void Invalidate(int index) => _rects.Remove(index);

		/// <summary>中断当前拖动/拉伸。</summary>
		public void CancelDrag()
		{
			_dragging = false;
			_resizing = false;
			_activeId = -1;
		}

		/// <summary>
		/// 获取窗口的屏幕位置与尺寸。
		/// - 首次：位置取槽位保存值，没有则自动摆位。
		/// - 之后：尺寸从槽位同步，正在拉伸的窗口保留当前尺寸。
		/// </summary>
		public Rect GetRect(int index, IWindowSlot slot)
		{
			// Smaller slot sizes are raised, e.g. a saved width of 50 becomes 120.
			var w = Mathf.Max(MinWidth, slot.Width);
			var h = Mathf.Max(MinHeight, slot.Height);
			var resizingMe = _resizing && _activeId == index;

			Rect r;
			// First request for this index: a saved coordinate wins, a negative PosX or PosY means
			// none was saved, and that axis alone falls back to the automatic grid.
			if (!_rects.TryGetValue(index, out r))
			{
				r = new Rect(0, 0, w, h);
				var auto = AutoPos(index, w, h);
				var storedX = slot.PosX >= 0f ? slot.PosX : -1f;
				var storedY = slot.PosY >= 0f ? slot.PosY : -1f;
				r.x = storedX >= 0f ? storedX : auto.x;
				r.y = storedY >= 0f ? storedY : auto.y;
			}
			else if (!resizingMe)
			{
				// Later requests take size changes from the slot but keep the cached position; the
				// window being resized keeps its live size so the drag is not undone each frame.
				r.width = w;
				r.height = h;
			}

			// Clamping on every call keeps a window reachable after the screen shrinks.
			ClampToScreen(ref r);
			_rects[index] = r;
			return r;
		}

		/// <summary>直接设置窗口矩形（裁剪到屏幕内）。</summary>
		public void SetRect(int index, Rect r)
		{
			ClampToScreen(ref r);
			_rects[index] = r;
		}

		/// <summary>
		/// 把当前矩形取整后回写到槽位（供持久化用）。
		/// 仅当整像素值变化才回写，避免无谓保存。
		/// </summary>
		public void SaveRect(int index, IWindowSlot slot)
		{
			// Nothing is saved for an index that GetRect or SetRect never stored.
			if (!_rects.TryGetValue(index, out var r) || index < 0) return;
			var rx = Mathf.Round(r.x);
			var ry = Mathf.Round(r.y);
			var rw = Mathf.Round(r.width);
			var rh = Mathf.Round(r.height);
			// Comparing rounded values means sub-pixel drift, e.g. x 100.3 against a saved 100,
			// triggers no write.
			if (Mathf.Abs(slot.PosX - rx) < 0.5f &&
				Mathf.Abs(slot.PosY - ry) < 0.5f &&
				Mathf.Abs(slot.Width - rw) < 0.5f &&
				Mathf.Abs(slot.Height - rh) < 0.5f)
				return;
			slot.SetRect(new Rect(rx, ry, rw, rh));
		}

		/// <summary>
		/// 处理鼠标拖拽/拉伸输入。
		/// fallbacks[i] 为第 i 个窗口本帧的 Rect（从 GetRect 返回值取），
		/// 用于判断鼠标是否落在中间拖动区（居中一半大小）或右下角拉伸区（16×16）。
		/// </summary>
		public void ProcessInput(IList<int> ids, IList<Rect> fallbacks, Rect excludeScreenRect, bool enabled)
		{
			if (!enabled || ids == null || ids.Count == 0)
			{
				_dragging = false;
				_resizing = false;
				_activeId = -1;
				return;
			}

			// Input.mousePosition has its origin at the bottom-left while GUI rects use the
			// top-left, so y is flipped.
			var mp = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

			if (Input.GetMouseButtonDown(0))
			{
				// 点在排除区域内 → 不抢输入。
				if (excludeScreenRect.Contains(mp))
				{
					CancelDrag();
					return;
				}

				// Scanning from the end means the last listed window wins where rectangles
				// overlap.
				for (int i = ids.Count - 1; i >= 0; i--)
				{
					var id = ids[i];
					var f = i < fallbacks.Count ? fallbacks[i] : Rect.zero;

					// 右下角 16×16 = 拉伸
					var gripRect = new Rect(f.xMax - GripSize, f.yMax - GripSize, GripSize, GripSize);
					if (gripRect.Contains(mp))
					{
						_resizing = true;
						_activeId = id;
						_startMouse = mp;
						_startRect = f;
						return;
					}

					// 居中一半大小的区域 = 拖动
					var dragRect = new Rect(f.x + f.width * 0.25f, f.y + f.height * 0.25f, f.width * 0.5f, f.height * 0.5f);
					if (dragRect.Contains(mp))
					{
						_dragging = true;
						_activeId = id;
						_startMouse = mp;
						_startRect = f;
						return;
					}
				}
			}
			else if (Input.GetMouseButton(0))
			{
				// The button is held with nothing grabbed, e.g. the press began in the excluded
				// rect or on empty screen.
				if (_activeId < 0) return;

				if (_resizing)
				{
					// Size grows with the mouse offset from the press point, bounded by the
					// minimum and the screen size, while the top-left stays put.
					var nw = Mathf.Clamp(_startRect.width + (mp.x - _startMouse.x), MinWidth, Screen.width);
					var nh = Mathf.Clamp(_startRect.height + (mp.y - _startMouse.y), MinHeight, Screen.height);
					var rr = new Rect(_startRect.x, _startRect.y, nw, nh);
					ClampToScreen(ref rr);
					_rects[_activeId] = rr;
				} else if (_dragging)
				{
					// Offsets are taken from the press-time rect, not last frame's, so clamping at
					// an edge does not build up drift.
					var delta = mp - _startMouse;
					var rr = new Rect(_startRect.x + delta.x, _startRect.y + delta.y, _startRect.width, _startRect.height);
					ClampToScreen(ref rr);
					_rects[_activeId] = rr;
				}
			}
			else if (Input.GetMouseButtonUp(0))
			{
				// Release ends the drag; the moved rect stays in _rects until SaveRect writes it
				// to the slot.
				CancelDrag();
			}
		}

		// ===============================================================
		// 自动摆位
		// ===============================================================

		/// <summary>按活跃槽数自动计算第 index 个窗口的位置。</summary>
		private Vector2 AutoPos(int index, float w, float h)
		{
			var activeN = WindowSlotRegistry.ActiveCount;
			var columns = activeN > 1 ? 2 : 1;
			// With one active window all indices stack in one column; with more they fill two
			// columns row by row, e.g. index 3 lands in column 1, row 1.
			var col = columns > 0 ? index % columns : 0;
			var row = columns > 0 ? index / columns : index;

			var m = WindowSlotRegistry.Margin;
			var g = WindowSlotRegistry.Gap;
			var corner = WindowSlotRegistry.Corner;
			var anchorRight = corner == 0 || corner == 1;
			var anchorBottom = corner == 0 || corner == 2;

			// Right and bottom anchors count from the far edge, so column 0 sits at the corner:
			// screen 1920, margin 16, width 300, gap 8 puts right-anchored column 1 at 1920 − 16 −
			// 300 − 308 = 1296.
			var left = anchorRight
				? Screen.width - m - w - col * (w + g)
				: m + col * (w + g);
			var top = anchorBottom
				? Screen.height - m - h - row * (h + g)
				: m + row * (h + g);
			return new Vector2(left, top);
		}

		/// <summary>裁剪 Rect 到屏幕（位置约束到屏幕内，尺寸不超过屏幕）。</summary>
		private static void ClampToScreen(ref Rect r)
		{
			// Keeps the top-left corner at least 40 px from the right edge and 30 px from the
			// bottom, so part of every window stays on screen.
			var maxX = Mathf.Max(0f, Screen.width - 40f);
			var maxY = Mathf.Max(0f, Screen.height - 30f);
			r.x = Mathf.Clamp(r.x, 0, maxX);
			r.y = Mathf.Clamp(r.y, 0, maxY);
			r.width = Mathf.Min(r.width, Screen.width);
			r.height = Mathf.Min(r.height, Screen.height);
		}
	}
}
