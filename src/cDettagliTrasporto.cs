/// <summary>
/// Holds one transport unit's details as public fields, a short and six strings, which callers set
/// and read directly with no checks.
/// </summary>
public class cDettagliTrasporto
{
    public short UnitaTrasporto;
    public string IdentificativoUnitaTrasporto;
    public string IdentificazioneCommercialeSigilli;
    public string InformazioniSigilli;
    public string LinguaInformazioniSigilli;
    public string InformazioniAggiuntive;
    public string LinguaInformazioniAggiuntive;

    /// <summary>
    /// Starts the short at zero and each string empty, not null.
    /// </summary>
    public cDettagliTrasporto()
    {
        this.UnitaTrasporto = 0;
        this.IdentificativoUnitaTrasporto = "";
        this.IdentificazioneCommercialeSigilli = "";
        this.InformazioniSigilli = "";
        this.LinguaInformazioniSigilli = "";
        this.InformazioniAggiuntive = "";
        this.LinguaInformazioniAggiuntive = "";
    }
}
