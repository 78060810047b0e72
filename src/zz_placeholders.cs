namespace RaltaTor.Fragments {
 public class DashboardEVNODORFragment : AndroidX.Fragment.App.Fragment { }
 public class FichaTecnicaVinhoFragment : Google.Android.Material.BottomSheet.BottomSheetDialogFragment { public FichaTecnicaVinhoFragment(Android.App.Activity a, RaltaTor.Models.Sommelier s, string d, string f){} }
 public class EVNODORNossasLojasFragment : AndroidX.Fragment.App.Fragment { }
}
namespace RaltaTor.Activities {
 public class EVNODORBuscaActivity : AndroidX.AppCompat.App.AppCompatActivity {}
 public class EVNODORSecoesDetalheActivity : AndroidX.AppCompat.App.AppCompatActivity {}
 public class ListasCompraItensActivity : AndroidX.AppCompat.App.AppCompatActivity { public void UpdateItem(RaltaTor.Models.TblPedidoItens i){} public void RemoverItem(RaltaTor.Models.TblPedidoItens i){} }
 public class EscolherFormaPagtoActivity : AndroidX.AppCompat.App.AppCompatActivity {}
}
