/*
 * A plain pair holding one line of character info and whether it is a title.
 */
using UnityEngine;

using GalriVo.UIFramework;

public class CharacterInfo
{
    public bool isTitle;
    public string infoString;
}
