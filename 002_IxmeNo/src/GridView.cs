namespace IxmeNo
{
    /// <summary>
    /// The site's grid. Every page names its grids GridView inside namespace IxmeNo and checks for
    /// the type name "IxmeNo.GridView" when it translates the column headers, so each grid in the
    /// markup is this class (tag prefix "ix", registered in web.config).
    /// </summary>
    public class GridView : System.Web.UI.WebControls.GridView
    {
    }
}
