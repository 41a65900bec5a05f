/*
 * Creates a template from a raw byte image, then finds one or several matches in search images,
 * filtered by a minimum score.
 */
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.TemplateMatching;

public interface ITemplateMatchingAlgorithm
{
    void CreateTemplate(byte[] templateImage, int width, int height);
    
    MatchResult Match(byte[] searchImage, int width, int height, double minScore = 0.5);
    
    MultiMatchResult MatchMultiple(byte[] searchImage, int width, int height, double minScore = 0.5, int maxCount = 10, double maxOverlap = 0.5);
}
