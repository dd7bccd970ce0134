/// <summary>
/// The current quest (R118/0): title and description wrapped for the quest page, its steps with
/// their target counts (-1 = no counter), the step reached and the progress within it.
/// </summary>
public class Inventory
{
	public int Id;

	public int CurrentStep;

	public int Progress;

	public string[] TitleLines;

	public string[] FooterLines;

	public string[] Steps;

	public short[] StepCounts;

	public string[] StepNotes;

	/// <summary>The note of the step reached, one entry a line; null when it has none.</summary>
	public string[] Intro => (CurrentStep >= 0 && CurrentStep < StepNotes.Length && !string.IsNullOrEmpty(StepNotes[CurrentStep])) ? StepNotes[CurrentStep].Split('\n') : null;

	public Inventory(short id, sbyte step, string name, string description, string[] steps, short[] counts, short progress, string[] notes)
	{
		Id = id;
		CurrentStep = step;
		Progress = progress;
		TitleLines = TextStyle.Normal.SplitLines(name, ActionMenu.ItemCellWidth - 20);
		FooterLines = TextStyle.Hint.SplitLines(description, ActionMenu.ItemCellWidth - 20);
		Steps = steps;
		StepCounts = counts;
		StepNotes = notes;
	}
}
