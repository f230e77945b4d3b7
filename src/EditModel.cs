/// <summary>
/// Keeps a ProjectFactoryHelper that is created once when the model is constructed.
/// </summary>
public class EditModel
{
    private ProjectFactoryHelper projectFactoryHelper;
    
    public EditModel()
    {
        projectFactoryHelper = new ProjectFactoryHelper();
    }

}
