/// <summary>
/// Plain holder for seven integer values, with no behaviour.
/// </summary>
public class MetricBlock {
    	public int Metric0;
    public int Metric1;
    public int Metric2;
    public int Metric3;
    public int Metric4;
    public int Metric5;
    public int Metric6;
     }
