namespace RaltaTor.Fragments {
 public class ContaFragment : AndroidX.Fragment.App.Fragment { public void recarregaMenu(){} }
 public class DashboardEVNODORFragment : AndroidX.Fragment.App.Fragment { }
 public class FichaTecnicaVinhoFragment : Google.Android.Material.BottomSheet.BottomSheetDialogFragment { public FichaTecnicaVinhoFragment(Android.App.Activity a, RaltaTor.Models.Sommelier s, string d, string f){} }
 public class EVNODORNossasLojasFragment : AndroidX.Fragment.App.Fragment { }
}
namespace RaltaTor.Activities {
 public class LoginActivity : AndroidX.AppCompat.App.AppCompatActivity {}
 public class CompletarCadastroActivity : AndroidX.AppCompat.App.AppCompatActivity {}
 public class NovoEnderecoStep1 : AndroidX.AppCompat.App.AppCompatActivity {}
 public class NovoEnderecoStep2 : AndroidX.AppCompat.App.AppCompatActivity {}
 public class AcompanharPedidoActivity : AndroidX.AppCompat.App.AppCompatActivity {}
 public class EVNODORBuscaActivity : AndroidX.AppCompat.App.AppCompatActivity {}
 public class EVNODORSecoesDetalheActivity : AndroidX.AppCompat.App.AppCompatActivity {}
 public class BloqueioUsuarioActivity : AndroidX.AppCompat.App.AppCompatActivity {}
}
