// The store's service: CEPs and bairros, delivery and pickup slots, opening hours, payment types, the FAQ and
// the app's version check.
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using static Server.ServerApp;

namespace Server
{
    static class Service
    {
        public static void Map(WebApplication app, Data data)
        {
            app.MapGet("/v2/getEnderecoByCEP/{cep}/{a}/{b}", (string cep) =>
                Ok(new { endereco = data.Endereco(cep) ?? new JObject { ["cep"] = cep, ["erro"] = "CEP não encontrado." } }));

            app.MapGet("/api/getBairrosByCidadeIbge/{chave}/{ibge}", (string ibge) =>
            {
                var bairros = data.Lista("bairros").Where(b => (string)b["ibge"] == ibge)
                    .Select(b => new JObject { ["id_bairro"] = b["id_bairro"], ["dbairro"] = b["dbairro"] }).ToList();
                return Ok(new { total_rows = bairros.Count, bairros });
            });

            app.MapGet("/v2/getHorariosEntregaBySubdominio/{subdominio}/{modo_entrega}/{id_bairro}/{qtde_volumes}/{vr_subtotal}",
                (string subdominio, int modo_entrega, int id_bairro, int qtde_volumes, string vr_subtotal) =>
                    Ok(new { horarios = data.Horarios(subdominio, modo_entrega, id_bairro, qtde_volumes, double.Parse(vr_subtotal, CultureInfo.InvariantCulture)) }));

            app.MapGet("/v2/getHorariosFuncionamentoBySubdominio/{subdominio}", (string subdominio) =>
                data.Store(subdominio) == null ? Retorno("estabelecimento-inexistente") : Ok(new { horarios_funcionamento = data.HorariosFuncionamento(subdominio) }));

            app.MapGet("/v2/getFormasPagtoBySubdominio/{subdominio}/{a}/{b}/{c}", (string subdominio) =>
                data.Store(subdominio) == null ? Retorno("estabelecimento-inexistente") : Ok(new { tipos_pagto = data.FormasPagto(subdominio) }));

            app.MapGet("/v2/getPerguntasFrequentesEVNODOR", () => Ok(new { perguntas = data.Seed["perguntas_frequentes"] }));

            // Compatible from the seed's minimum version for that platform on.
            app.MapGet("/api/isVersaoAppCompat/{chave}/{tipo}/{versao}/{pacote}", (string tipo, string versao) =>
                Ok(new { is_compat = Version.Parse(versao) >= Version.Parse((string)data.Seed["versao_minima_" + tipo]) ? 1 : 0 }));
        }
    }
}
