using System;
using UnityEngine;

/// <summary>
/// The mealtime (snack box) announcement: an ok dialog with a picture beside its text.
/// </summary>
public class FPageSnackBoxDialog : FPageOkDialog
{
	public FPageSnackBoxDialog(string name) : base(name)
	{
	}
}
