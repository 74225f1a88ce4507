/*
 * Thrown when a requested entity does not exist; the AI Tools exception filter answers it with 400.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Exceptions;

public class EntityNotFoundException(string message) : Exception(message);
