/// <summary>
/// Holds an integer weight, set at construction and changeable later, for use in weighted random
/// picks.
/// </summary>
public class WeightedObject : IWeightedObject
{
    public WeightedObject(int weight)
    {
        Weight = weight;
    }

    public int Weight
    {
        get;
        set;
    }
}
