namespace SBLDAPSCore
{
    /// <summary>
    /// An AddRequest ([APPLICATION 8]): the new entry's DN and its attributes, each a sequence of
    /// its type and set of values.
    /// </summary>
    internal class TElLDAPAddMessage : SBLDAPSCore.TElLDAPMessage
    {
        public TElLDAPAddMessage(int MessageID, string LDAPDN, TElLDAPPartialAttribute[] Attrs) : base(MessageID, 104)
        {
            try
            {
                SBASN1Tree.TElASN1ConstrainedTag Op = (SBASN1Tree.TElASN1ConstrainedTag)FRootTag.GetField(FRootTag.AddField(true));
                FOpTag = Op;
                Op.TagId = 104;
                SBASN1Tree.TElASN1SimpleTag Tag = (SBASN1Tree.TElASN1SimpleTag)Op.GetField(Op.AddField(false));
                Tag.TagId = 4;
                Tag.Content = SBUtils.__Global.BytesOfString(LDAPDN);
                SBASN1Tree.TElASN1ConstrainedTag List = (SBASN1Tree.TElASN1ConstrainedTag)Op.GetField(Op.AddField(true));
                List.TagId = 48;
                for (int i = 0; Attrs != null && i < Attrs.Length; i++)
                {
                    SBASN1Tree.TElASN1ConstrainedTag Attr = (SBASN1Tree.TElASN1ConstrainedTag)List.GetField(List.AddField(true));
                    Attr.TagId = 48;
                    // An entry's attributes carry no operation: the type and the set of values.
                    SBASN1Tree.TElASN1SimpleTag Type_ = (SBASN1Tree.TElASN1SimpleTag)Attr.GetField(Attr.AddField(false));
                    Type_.TagId = 4;
                    Type_.Content = SBUtils.__Global.BytesOfString(Attrs[i].Type_);
                    SBASN1Tree.TElASN1ConstrainedTag Vals = (SBASN1Tree.TElASN1ConstrainedTag)Attr.GetField(Attr.AddField(true));
                    Vals.TagId = 49;
                    for (int j = 0; j < Attrs[i].Count; j++)
                    {
                        SBASN1Tree.TElASN1SimpleTag Val = (SBASN1Tree.TElASN1SimpleTag)Vals.GetField(Vals.AddField(false));
                        Val.TagId = 4;
                        Val.Content = Attrs[i][j].Value;
                    }
                }
            }
            catch (System.Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
                throw new EElLDAPSClientError(81, "Internal error: %s", E.Message);
            }
        }
    }
}
