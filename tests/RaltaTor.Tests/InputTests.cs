/*
 * Checks the CPF and CNPJ validators and the text masks on EditText fields. Text is typed one
 * character at a time, so each mask's listener runs per keystroke as it would on a keyboard.
 */
using System.Globalization;
using Android.Widget;
using RaltaTor.Helpers;
using RaltaTor.Listeners;

namespace RaltaTor.Tests;

[Collection("app")]
public class InputTests
{
    [Fact]
    public void CpfAndCnpjAreCheckedByTheirDigitsMaskedOrNot()
    {
        // Masked and bare digits both pass; a wrong check digit, repeated digits, a misplaced
        // separator and a short number all fail.
        Assert.True(RegexValidations.IsValidCPF("529.982.247-25"));
        Assert.True(RegexValidations.IsValidCPF("52998224725"));
        Assert.False(RegexValidations.IsValidCPF("529.982.247-24"));
        Assert.False(RegexValidations.IsValidCPF("111.111.111-11"));
        Assert.False(RegexValidations.IsValidCPF("529.982.24725"));
        Assert.False(RegexValidations.IsValidCPF("5299822472"));
        Assert.True(RegexValidations.IsValidCNPJ("11.222.333/0001-81"));
        Assert.True(RegexValidations.IsValidCNPJ("11222333000181"));
        Assert.False(RegexValidations.IsValidCNPJ("11.222.333/0001-18"));
        Assert.False(RegexValidations.IsValidCNPJ("00.000.000/0000-00"));
    }

    [Fact]
    public void MasksFormatWhatIsTypedAndLetItBeErased()
    {
        // Only sets up a phone so that Application.Context can create the fields.
        Backend.Phone();
        var cpf = new EditText(Android.App.Application.Context);
        var mascara = new Mask(cpf, "###.###.###-##", "");
        cpf.AddTextChangedListener(mascara);

        Type(cpf, "529");
        // Filling a group adds its separator right away; erasing removes just the separator, which
        // isn't added back.
        Assert.Equal("529.", cpf.Text);
        Erase(cpf);
        Assert.Equal("529", cpf.Text);
        Type(cpf, "982247250");
        Assert.Equal("529.982.247-25", cpf.Text);
        Assert.True(RegexValidations.IsValidCPF(cpf.Text));

        var troco = new EditText(Android.App.Application.Context) { Text = "0,00" };
        troco.AddTextChangedListener(new MaskCurrencyReverse(troco));
        // The currency mask fills from the right: 123456 becomes 1.234,56, and deleting the last
        // character shifts the digits back to 123,45.
        Type(troco, "123456");
        Assert.Equal("1.234,56", troco.Text);
        Erase(troco);
        Assert.Equal("123,45", troco.Text);
        Assert.Equal(123.45, double.Parse(troco.Text, new CultureInfo("pt-BR")));
    }

    static void Type(EditText campo, string texto)
    {
        foreach (char c in texto)
            campo.Append(c.ToString());
    }

    /// <summary>
    /// Deletes the last character, like a backspace at the end of the text.
    /// </summary>
    static void Erase(EditText campo) => campo.EditableText.Delete(campo.Length() - 1, campo.Length());
}
