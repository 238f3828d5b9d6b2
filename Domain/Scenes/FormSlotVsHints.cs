namespace MeldeTro.Domain.Scenes;

/// <summary>
/// Optional hints that describe what kind of form a slot prefers.
/// </summary>
/// <param name="SuggestedFormType">Optional category name such as Sword, Car, or Spaceship.</param>
/// <param name="Category">Optional broader grouping used by authoring tools.</param>
/// <param name="Priority">Priority used when more than one form is available.</param>
public sealed record FormSlotVsHints(string? SuggestedFormType = null, string? Category = null, int Priority = 0);
