/*
 * Serializable wrapper so a list of RubbleData entries can be stored.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class FractureRubbleData
{
    public List<RubbleData> Rubble;
}
