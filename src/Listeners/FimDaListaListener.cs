using System;
using AndroidX.RecyclerView.Widget;

namespace RaltaTor.Listeners
{
    /// <summary>
    /// Calls fimDaLista when the user scrolls a list (linear or grid) down to its last row.
    /// </summary>
    public class FimDaListaListener : RecyclerView.OnScrollListener
    {
        private Action fimDaLista;

        public FimDaListaListener(Action fimDaLista)
        {
            this.fimDaLista = fimDaLista;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            var layoutManager = (LinearLayoutManager)recyclerView.GetLayoutManager();
            if (dy > 0 && layoutManager.FindLastVisibleItemPosition() >= layoutManager.ItemCount - 1)
                fimDaLista();
        }
    }
}
