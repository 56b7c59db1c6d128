/// <summary>
/// Contract for a step that is handed a GridData and returns nothing.
/// </summary>
public interface IGridPreprocessor
{
    void Preprocess(GridData grid);
}
