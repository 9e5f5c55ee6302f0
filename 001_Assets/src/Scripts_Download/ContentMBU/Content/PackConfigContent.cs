/*
 * Holds a public list of unsigned pack ids, which stays null until assigned.
 */
using System.Collections.Generic;

public class PackConfigContent : BaseContent
{
    public List<uint> pack_list;

    public PackConfigContent()
    {
    }
}
