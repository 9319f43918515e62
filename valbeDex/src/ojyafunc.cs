/*
 * Returns fixed parameter names and values in pairs: keyValnotix with valueValnotix, keyValnotix2
 * with valueValnotix2.
 */
namespace valbeDex
{
  public class ojyafunc
  {
    public static string keyValnotix(){
      return "access_token";
    }

    public static string valueValnotix(){
      return "";
    }

    public static string keyValnotix2(){
      return "client_secret";
    }

    public static string valueValnotix2(){
      return "YOUR_CLIENT_SECRET";
    }

  }

}
