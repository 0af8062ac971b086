/*
 * Declares an empty public class with no members in the root namespace.
 */
namespace CompetitionManager;

public class SharedResource;
