/// <summary>
/// Internal single-method contract that receives one string through ShowText.
/// </summary>
internal interface ITextSink
{
	void ShowText(string p0);
}
