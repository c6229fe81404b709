// Stand-in for the 3-D library's string resources: the one string the module uses.
namespace NorleZo.ThreeDModel.Properties;

public static class ThreeDModel_Strings
{
    public static string Title_SaveDialog_CreateAnimationVideo => "Create animation video";
}
