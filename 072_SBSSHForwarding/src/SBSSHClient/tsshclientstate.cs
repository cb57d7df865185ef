/*
 * Defines a three-value enum naming stages of the identification-line exchange.
 */
using SBConstants;
using SBStrUtils;
using SBSSHConstants;

namespace SBSSHClient
{
   public enum TSSHClientState
   {
      csBefore,
      csIdentificationLineReceived,
      csIdentificationLineSent
   }

}
