namespace RaltaTor.Activities {
 public class ListasCompraItensActivity : AndroidX.AppCompat.App.AppCompatActivity { public void UpdateItem(RaltaTor.Models.TblPedidoItens i){} public void RemoverItem(RaltaTor.Models.TblPedidoItens i){} }
 public class EscolherFormaPagtoActivity : AndroidX.AppCompat.App.AppCompatActivity {}
}
