// Stand-in for ExitGames.Client.Photon.Hashtable of the Photon client library, not Photon:
// a System.Collections.Hashtable (a missing key answers null), as the game scripts use it.
namespace ExitGames.Client.Photon {
	public class Hashtable : System.Collections.Hashtable {
	}
}
