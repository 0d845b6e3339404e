/*
 * Offers static password decryption that creates a native password object and then throws, so it
 * never returns.
 */
using System;

namespace SelreTix
{
   public class PasswordWrapper
   {
      public PasswordWrapper()
      {
      }

      /// <summary>
      /// The ref argument is never assigned, and no int is returned, because every call ends in
      /// NotImplementedException.
      /// </summary>
      public static int decrypt(string r_szEncryptedPasswordManaged, ref String r_szPasswordManaged)
      {
         AppMgrCppSharp.CVPasswordCppSharp password = new AppMgrCppSharp.CVPasswordCppSharp();
         throw new NotImplementedException("This functionality is not yet implemented for .Net core!!");
      }
   }
}
