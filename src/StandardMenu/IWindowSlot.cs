using UnityEngine;

namespace StandardMenu
{
	/// <summary>
	/// 一个窗口的持久化槽位：WindowLayoutStore 从这里读保存的位置与尺寸，并把调整结果写回。
	/// 由调用方（各 mod 自己的窗口配置）实现并传入。
	/// </summary>
	public interface IWindowSlot
	{
		/// <summary>保存的左上角 X；负数表示没有保存过，由自动摆位决定。</summary>
		float PosX { get; }

		/// <summary>保存的左上角 Y；负数表示没有保存过。</summary>
		float PosY { get; }

		float Width { get; }

		float Height { get; }

		/// <summary>写回取整后的窗口矩形。</summary>
		void SetRect(Rect rect);
	}
}
