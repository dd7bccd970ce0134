/*
 * Turns a task's progress toward its goal into a status string. Busy wins first, then complete
 * (kind 0 at goal), then claimable (kind 1 at goal and not busy), and otherwise in progress.
 */
using System;

internal class TaskProgress
{
	public bool CanClaim
	{
		get
		{
			// A Goal of 0 or less never counts as reached.
			return this.Kind == 1 && this.Goal > 0 && this.Progress >= this.Goal && !this.isBusy;
		}
	}

	public bool IsComplete
	{
		get
		{
			return this.Kind == 0 && this.Goal > 0 && this.Progress >= this.Goal;
		}
	}

	public string StatusText
	{
		get
		{
			if (!this.isBusy)
			{
				if (this.IsComplete)
				{
					return "Đã nhận đủ";
				}
				if (this.CanClaim)
				{
					return "Có thể nhận";
				}
				return "Đang thực hiện";
			}
			return "Đang xử lý...";
		}
	}

	public string Name;

	public string Description;

	public string[] Rewards;

	public sbyte Tier;

	public sbyte Kind;

	public sbyte Level;

	public int Progress;

	public int Goal;

	public int Cost;

	public int Reward;

	public bool isBusy;
}
