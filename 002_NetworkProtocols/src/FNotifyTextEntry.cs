/*
 * Holds one notification text with its error and history flags and a timeout range, all set at
 * once through the constructor.
 */
using System;

public class FNotifyTextEntry
{
    /// <summary>
    /// The single constructor assigns every field, so these initial values are always overwritten.
    /// </summary>
    public int ID = -1;
    public string Text = String.Empty;
    public bool IsError = false;
    public bool AddToHistory = false;

    public float MinTimeout = 1.0f;
    public float MaxTimeout = 10.0f;

    public FNotifyTextEntry(int id, string text, bool isError, bool addToHistory, float minTimeout, float maxTimeout)
    {
        this.ID = id;
        this.Text = text;
        this.IsError = isError;
        this.AddToHistory = addToHistory;

        this.MinTimeout = minTimeout;
        this.MaxTimeout = maxTimeout;
    }

}
