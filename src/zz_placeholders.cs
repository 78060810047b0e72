namespace RaltaTor.Fragments {
 public class ContaFragment : AndroidX.Fragment.App.Fragment { public void recarregaMenu(){} }
}
namespace RaltaTor.Activities {
 public class LoginActivity : AndroidX.AppCompat.App.AppCompatActivity {}
 public class CompletarCadastroActivity : AndroidX.AppCompat.App.AppCompatActivity {}
 public class NovoEnderecoStep1 : AndroidX.AppCompat.App.AppCompatActivity {}
 public class NovoEnderecoStep2 : AndroidX.AppCompat.App.AppCompatActivity {}
 public class AcompanharPedidoActivity : AndroidX.AppCompat.App.AppCompatActivity {}
 public class ListasCompraItensActivity : AndroidX.AppCompat.App.AppCompatActivity { public void UpdateItem(RaltaTor.Models.TblPedidoItens i){} public void RemoverItem(RaltaTor.Models.TblPedidoItens i){} }
 public class EscolherFormaPagtoActivity : AndroidX.AppCompat.App.AppCompatActivity {}
 public class BloqueioUsuarioActivity : AndroidX.AppCompat.App.AppCompatActivity {}
}
