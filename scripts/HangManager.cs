/// <summary>
/// A static flag shared by all users; it is not reset automatically.
/// </summary>
public class HangManager
{
    /*
     * knows if the window is hanged or not
     */
    public static bool isHanged = false; 
    

}
