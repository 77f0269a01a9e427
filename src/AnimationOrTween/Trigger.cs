namespace AnimationOrTween
{
	/// <summary>
	/// What triggers this script acts upon.
	/// </summary>

	public enum Trigger
	{
		/// <summary>
		/// Values are implicit by position, so new triggers belong at the end.
		/// </summary>
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}
}
