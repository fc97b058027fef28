namespace Script.IHM
{
    /// <summary>The kinds of examination annotation, in the order of the note form's type dropdown.</summary>
    public enum TypeOfExaminationTicket
    {
        Ticket,
        Note
    }
}
