/*
 * Immutable input records describe a structure to generate, along with its openings and exclusion
 * zones; the list properties default to null rather than empty, so readers must null-check them.
 */
using System;
using System.Collections.Generic;

namespace MeldeTro.McpSceneArchitect.Procedural;

/// <summary>
/// The span runs from (StartX, StartZ) to (EndX, EndZ) on the ground plane, with no Y coordinate.
/// </summary>
public sealed record StructureDefinition(
    string Type,
    string Name,
    double StartX,
    double StartZ,
    double EndX,
    double EndZ,
    int Height = 1,
    string? WallStyle = null,
    List<WallOpening>? Openings = null,
    double? Radius = null,
    bool HasRoof = true,
    string? RoofAsset = null,
    int Count = 10,
    double MinSpacing = 2.0,
    List<string>? AssetSet = null,
    double MinScale = 0.8,
    double MaxScale = 1.2,
    List<ExclusionZone>? Exclusions = null);

public sealed record WallOpening(
    double Position,
    string Type,
    int Width = 1);

/// <summary>
/// Each zone is a centre on the X/Z plane plus a radius.
/// </summary>
public sealed record ExclusionZone(
    double X,
    double Z,
    double Radius);
