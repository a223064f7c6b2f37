/*
 * Sprite-only entity that never clips against tiles. Its update and render priorities and its
 * suspension outside the view can be set after construction, placing it before or after its parent
 * and siblings.
 */
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities;

internal class DecorationEntity : BaseEntity
{
	private int _UpdatePriority = 0;
	protected override int UpdatePriority
	{
		get
		{
			return _UpdatePriority;
		}
	}

	private int _RenderPriority = 0;
	protected override int RenderPriority
	{
		get
		{
			return _RenderPriority;
		}
	}

	public override bool ApplyClipping
	{
		get
		{
			return false;
		}
	}

	private bool _SuspendWhenOutsideView;
	public override bool SuspendWhenOutsideView
	{
		get
		{
			return _SuspendWhenOutsideView;
		}
	}

	public DecorationEntity(ViewManager viewManager, BaseView view, string spriteFile) : base(viewManager, view, spriteFile)
	{

	}

	public void SetSuspendWhenOutsideView(bool value)
	{
		this._SuspendWhenOutsideView = value;
	}

	/// <summary>
	/// Takes effect on the parent's next Update or Render, since priorities are read again on each
	/// pass.
	/// </summary>
	public void SetUpdatePriority(int timing)
	{
		this._UpdatePriority = timing;
	}

	public void SetRenderPriority(int timing)
	{
		this._RenderPriority = timing;
	}
}
